using TaskManagement;

namespace VELDELIA.MVVM
{
    /// <summary>
    /// A view model whose commands come from a factory made for it.
    /// </summary>
    public abstract class TaskBoundCommandedViewModel : BaseViewModel
    {
        protected TaskBoundCommandedViewModel(ITaskManager taskManager, ICommandFactoryFactory commandFactoryFactory)
        {
            Commands = commandFactoryFactory.CreateFor(this);
        }
    }
}
