namespace VELDELIA.Infrastructure
{
    /// <summary>Marks a class that VELDELIABootstrapper registers as a service by scanning.</summary>
    public interface IRegisterAsService { }
}

namespace VELDELIA.MVVM
{
    /// <summary>Marks a view model that VELDELIABootstrapper registers by scanning.</summary>
    public interface IRegisterAsViewModel { }
}
