/*
 * Builds view models with ActivatorUtilities, taking constructor parameters from the injected
 * service provider and filling the rest from the Revit document, application and path passed in.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Extensions.DependencyInjection;

namespace VELDELIA.Infrastructure
{
    public class ViewModelFactory : IViewModelFactory, IRegisterAsService
    {
        private readonly IServiceProvider _provider;

        public ViewModelFactory(IServiceProvider provider)
        {
            _provider = provider;
        }

        public T Create<T>() where T : class
        {
            return ActivatorUtilities.CreateInstance<T>(_provider);
        }
        public T Create<T>(Document doc, UIApplication uiApp) where T : class
        {
            // Extra arguments are matched to constructor parameters by type, so T need not be
            // registered; a parameter neither supplied nor resolvable makes creation throw.
            return ActivatorUtilities.CreateInstance<T>(_provider,doc,uiApp);
        }
        public T Create<T>(Document doc, UIApplication uiApp, string path) where T : class
        {
            return ActivatorUtilities.CreateInstance<T>(_provider, doc, uiApp, path);
        }
    }
}
