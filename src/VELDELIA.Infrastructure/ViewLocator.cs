/*
 * Maps view model types to factories that create their views or windows, and the bootstrapper
 * fills these maps from [ViewFor] attributes. Lookup uses the view model's exact runtime type, so
 * a derived view model does not match a view registered for its base type. Each resolve creates a
 * new instance through the view type's parameterless constructor and attaches the view model to
 * it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using FABAstyles;

namespace VELDELIA.Infrastructure
{
    public static class ViewLocator
    {
        private static readonly Dictionary<Type, Func<object, UserControl>> _registrations = new();
        private static readonly Dictionary<Type, Func<object, Window>> _windowMap = new();

        public static void RegisterView(Type viewModelType, Type viewType)
        {
            // Registering the same view model type again replaces its factory.
            _registrations[viewModelType] = vm =>
            {
                var view = (UserControl)Activator.CreateInstance(viewType)!;
                view.DataContext = vm;
                return view;
            };
        }

        public static void RegisterWindow(Type viewModelType, Type windowType)
        {
            _windowMap[viewModelType] = vm =>
            {
                var window = (Window)Activator.CreateInstance(windowType)!;
                // A VELDELIAWindow receives the view model on ContentPresenterDataContext. Any
                // other window receives it on DataContext.
                if (window is VELDELIAWindow fw)
                    fw.ContentPresenterDataContext = vm;
                else
                    window.DataContext = vm;
                return window;
            };
        }

        public static UserControl ResolveView(object viewModel)
        {
            if (_registrations.TryGetValue(viewModel.GetType(), out var create))
                return create(viewModel);

            throw new InvalidOperationException("View not found.");
        }

        public static Window ResolveWindow(object viewModel)
        {
            if (_windowMap.TryGetValue(viewModel.GetType(), out var create))
                return create(viewModel);

            throw new InvalidOperationException(
                "Required window for this command is missing.");
        }
    }
}
