/*
 * Builds a new CommandFactory bound to the given view model on each CreateFor call.
 */
using VELDELIA.MVVM;

namespace VELDELIA.Infrastructure
{
    public class CommandFactoryFactory : ICommandFactoryFactory, IRegisterAsService
    {
        public ICommandFactory CreateFor(BaseViewModel viewModel)
        {
            return new CommandFactory(viewModel);
        }
    }
}
