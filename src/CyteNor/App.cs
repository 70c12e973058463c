using Autodesk.Revit.Attributes;
using System;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using UserManagement;
using Autodesk.Revit.UI.Events;
using AssemblyLoaders;
using Database_Handler;
using System.Linq;
using System.IO;
using System.Diagnostics;
using VELDELIA.Infrastructure;
using VELDELIACommandAttributes;
using FABAstyles;

namespace CyteNor
{
    class App : IExternalApplication
    {
        public static UIControlledApplication _cachedUiCtrlApp;
        public static UIApplication _cachedUIapp;
        public static App ThisApp;
        public static string _revitVersion;
        public User _user;
        private string _assemblyPath;
        private string LoginUserId;

        public Result OnStartup(UIControlledApplication uiCtrlApp)
        {

            uiCtrlApp.ControlledApplication.ApplicationInitialized += OnApplicationInitialized;

            VELDELIABootstrapper.Initialize();

            FABAstyles.VELDELIAResourceLoader.LoadResources();

            _cachedUiCtrlApp = uiCtrlApp;
            _revitVersion = uiCtrlApp.ControlledApplication.VersionNumber;
            ThisApp = this;

            _assemblyPath = Assembly.GetExecutingAssembly().Location;

            DynamicAssemblyLoader.LoadRevitAssemblies(_revitVersion);

            uiCtrlApp.Idling += OnIdling;

            return Result.Succeeded;
        }

        private bool ShowAddUserPopup(User user)
        {
            AddUserWindow addUserWindow = new AddUserWindow(user);

            // Zeige das Fenster als Dialog
            bool? result = addUserWindow.ShowDialog();

            if (result == true)
            {
                user.UserName = addUserWindow.GetUser().UserName;
                user.Company = addUserWindow.GetUser().Company;
                user.Email = addUserWindow.GetUser().Email;

                return true;
            }
            return false;
        }
        private void ShowStartUpWindow(User user)
        {
            
            SplashLauncher.Show(user);
        }

        private List<PushButton> _ribbonButtons = new();
        private List<RibbonPanel> _ribbonPanels = new();

        void OnIdling(object sender, IdlingEventArgs e)
        {
            //Need to unsubscribe from Idling event, because otherwise function will be excecuted all the time, as long as revit gui is in idle
            _cachedUiCtrlApp.Idling -= OnIdling;

            // Cache the UI application reference for later use
            _cachedUIapp = sender as UIApplication;

            // Kick off the update check in the background so startup isn't blocked.
            _ = Task.Run(async () => await PluginUpdateHandler.RunUpdateCheck(_cachedUIapp));

            LoginUserId = _cachedUIapp.Application.LoginUserId;

            _user = new User();
            _user.SetLoginUserId(LoginUserId);

            //Immer das StartUp-Fenster anzeigen in seiner Position
            ShowStartUpWindow(_user);

            if (!CheckUserExistenceAndReturnToSync(LoginUserId))
            {
                if (!ShowAddUserPopup(_user))
                {
                    //Wenn der User unvollständig ist, soll er nicht gespeichert werden können und auch keine Anfragen starten, daher return
                    return;
                }
                //berücksichtigt, dass der User bereits im Backend ist, aber noch nicht auf die Datenbank zugegriffen werden kann
                WaitForTwoSecondsAsync().GetAwaiter().GetResult();
                // Überprüfen, ob Abfragen immer noch nicht genutzt werden können 
                if (!CheckUserExistenceAndReturnToSync(LoginUserId))
                {
                    //Falls der User nicht im Backend hingunzufügt werden konnte, wird abgebrochen, da keine User gecheckt werden müssen
                    return;
                }               
            }

            //Es wird versucht die User Informationen zu holen
            RetrieveExistingUserDetailsSync(LoginUserId, _user);

            List<string> AllowedToolCodes = _user.AllowedToolCodes;

            VELDELIACommandDiscovery.EnsureAllCommandAssembliesLoaded();

            // Hole alle VELDELIA-Commands aus allen geladenen Assemblies
            var veldeliaCommands = VELDELIACommandDiscovery.GetAllCommandsWithVELDELIAAttribute();

            // Prüfe ob Debugger verbunden ist (DEBUG-Modus: Alle Commands registrieren)
            bool isDebuggerAttached = Debugger.IsAttached;

            foreach (var commandType in veldeliaCommands)
            {
                var attribute = VELDELIACommandDiscovery.GetVELDELIAAttribute(commandType);

                // Registriere Command wenn:
                // - Debugger ist attached (DEBUG-Modus), ODER
                // - Command ist öffentlich (AccessLevel = 0), ODER
                // - User hat Berechtigung (ToolCode in AllowedToolCodes)
                if (isDebuggerAttached || attribute.AccessLevel == EAccessLevel.Public || AllowedToolCodes.Contains(attribute.ToolCode))
                {
                    RegisterCommand(commandType, attribute.TabName, attribute.PanelName);
                }
            }

            UpdateButtonStates(_user);
        }

        private void OnApplicationInitialized(object sender, Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs e)
        {
            
        }
        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        private async Task WaitForTwoSecondsAsync()
        {
            //is user added to the database or not, give the backend two seconds to implement the user!
            await Task.Delay(2000).ConfigureAwait(false);
        }
        public async Task<bool> CheckIfUserExistsAsync(string loginUserID)
        {
            RevitApiClient verbinderLib = new RevitApiClient();
            //as the check is asynchronous, this code needs async await as well. However, here, this async method is not called in an async method...so wrapp it!
            bool isExistent = await verbinderLib.CheckUserExists(loginUserID);
            return isExistent;
        }
        public bool CheckUserExistenceAndReturnToSync(string loginUserID) //-> using this method within REvit (no async allowed in regular methods), main class
        {
            //here async and await are omitted, and turning the async method into a synchronous one, to verify if user exists
            return Task.Run(async () => await CheckIfUserExistsAsync(loginUserID)).GetAwaiter().GetResult();
        }

        private void RetrieveExistingUserDetailsSync(string loginUserID, User user)
        {
            //here async and await are omitted, and turning the async method into a synchronous one, to update user informationen
            Task.Run(async () => await RetrieveExistingUserDetailsAsync(loginUserID, user)).GetAwaiter().GetResult();
        }

        private async Task RetrieveExistingUserDetailsAsync(string loginUserID, User user)
        {
            RevitApiClient verbinderLib = new RevitApiClient();
            //dazu noch extra asynchrone codes aufrufen, die alle nacheinander aufgerufen werden

            //Namen abrufen, um ihn später anzeigen zu können
            await verbinderLib.RetrieveUsername(loginUserID, user);
            //Company abrufen
            await verbinderLib.RetrieveCompany(loginUserID, user);

            await verbinderLib.RetrieveLicenseExpiry(loginUserID, user);

            await verbinderLib.RetrievePersonalMessages(loginUserID, user);

            await verbinderLib.RetrieveToolAccess(loginUserID, user);

            user.userCheckResult.HasLicense = await verbinderLib.CheckUserHasLicense(loginUserID);
            user.userCheckResult.LicenseValid = await verbinderLib.CheckLicenseExpiry(loginUserID);
        }

        /// <summary>
        /// Registriert einen Command in der Revit Ribbon Bar
        /// </summary>
        /// <param name="commandType">Der zu registrierende Command-Typ</param>
        /// <param name="tabName">Der Ribbon-Tab-Name</param>
        /// <param name="panelName">Der Panel-Name</param>
        private void RegisterCommand(Type commandType, string tabName, string panelName)
        {
            if (!IsRibbonTabAvailable(_cachedUiCtrlApp, tabName))
            {
                _cachedUiCtrlApp.CreateRibbonTab(tabName);

            }

            var panel = _cachedUiCtrlApp.GetRibbonPanels(tabName).FirstOrDefault(p => p.Name == panelName);
            if (panel == null)
            {
                panel = _cachedUiCtrlApp.CreateRibbonPanel(tabName, panelName);
                _ribbonPanels.Add(panel);
            }

            string commandClassName = commandType.Name;
            string commandName = commandClassName.Replace("Command_", "");

            var pushButtonData = CreateButtonData(commandType, commandClassName, commandName);

            var commandButton = panel.AddItem(pushButtonData) as PushButton;

            if (commandButton != null)
            {
                _ribbonButtons.Add(commandButton);
            }
        }
        private static bool IsRibbonTabAvailable(UIControlledApplication uiCtrlApp, string tabName)
        {
            try
            {
                // Prüft, ob das Ribbon-Panel existiert
                uiCtrlApp.GetRibbonPanels(tabName);
                return true; // Ribbon ist bereits vorhanden
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
                return false; // Ribbon fehlt
            }
        }

        private PushButtonData CreateButtonData(Type commandType, string commandClassName, string commandName)
        {
            var pushButtonData = new PushButtonData(
            commandClassName,
            commandClassName,  // Text auf Button
            commandType.Assembly.Location,
            commandType.FullName);

            string buttonIconName = $"ButtonIcon_{commandName}";

            // WICHTIG: Icons sind jetzt in Resources DLL (WPF Resources Pattern)
            var resourcesAssembly = typeof(Resources.ResourceClass).Assembly;

            pushButtonData.Image =
            PngImageSource(resourcesAssembly, buttonIconName + "_16px.png") ??
            PngImageSource(resourcesAssembly, "ButtonIcon_Default_16px.png");

            pushButtonData.LargeImage =
            PngImageSource(resourcesAssembly, buttonIconName + "_32px.png") ??
            PngImageSource(resourcesAssembly, "ButtonIcon_Default_32px.png");

            pushButtonData.ToolTipImage =
                PngImageSource(resourcesAssembly, buttonIconName + "_1200px.png") ??
                PngImageSource(resourcesAssembly, "ButtonIcon_Default_1200px.png");

            pushButtonData.Text = GetButtonText(commandType, "Text_" + commandName);
            pushButtonData.LongDescription = GetButtonText(commandType, "LongDescription_" + commandName);
            pushButtonData.ToolTip = GetButtonText(commandType, "Tooltip_" + commandName);

            return pushButtonData;
        }

        private string GetButtonText(Type commandType, string methodName)
        {
            try
            {
                var toolTipsType = commandType.Assembly.GetTypes()
                    .FirstOrDefault(t => t.Name == "Tooltips" && t.IsClass);

                if (toolTipsType == null)
                    return "No information available";

                var method = toolTipsType.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public);

                if (method == null)
                    return "No information available";

                return method.Invoke(null, null)?.ToString() ?? "No information available";
            }
            catch
            {
                return "No information available";
            }
        }

        private ImageSource PngImageSource(Assembly assembly, string embeddedPath)
        {
            // WPF Resources Pattern: Icons sind embedded in Resources DLL
            string resource = assembly.GetName().Name + ".ButtonIcons." + embeddedPath;

            if (!assembly.GetManifestResourceNames().Contains(resource))
                return null;

            Stream stream = assembly.GetManifestResourceStream(resource);

            BitmapDecoder decoder = new PngBitmapDecoder(
            stream,
            BitmapCreateOptions.PreservePixelFormat,
            BitmapCacheOption.Default);

            BitmapFrame frame = decoder.Frames[0];

            return new DrawingImage(CreateDrawing(frame));
        }

        private Drawing CreateDrawing(BitmapFrame bitmapFrame)
        {
            DrawingGroup drawingGroup = new DrawingGroup();
            drawingGroup.Children.Add(new ImageDrawing(bitmapFrame, new System.Windows.Rect(
                0, 0, bitmapFrame.PixelWidth, bitmapFrame.PixelHeight)));

            return drawingGroup;
        }

        /// <summary>
        /// Aktualisiert den Aktivierungszustand der Buttons basierend auf dem Lizenz-Status
        /// </summary>
        /// <param name="user">Der User mit Lizenz-Informationen</param>
        private void UpdateButtonStates(User user)
        {
            foreach (var button in _ribbonButtons)
            {
                // Null-Check: Ribbon-Buttons nur aktivieren wenn Lizenz GÜLTIG ist
                if (user.userCheckResult != null && user.userCheckResult.LicenseValid)
                {
                    button.Enabled = true;
                }
                else
                {
                    button.Enabled = false;
                }
            }
        }
    }
}
