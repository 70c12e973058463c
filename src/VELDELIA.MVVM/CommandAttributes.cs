using System;

namespace VELDELIACommandAttributes
{
    /// <summary>
    /// Public commands get a ribbon button for every user; others only for users whose tool codes include
    /// theirs.
    /// </summary>
    public enum EAccessLevel
    {
        Public = 0,
        Restricted = 1,
    }

    /// <summary>
    /// Marks an external command for the ribbon: its tool code, who may use it, and where its button goes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class VELDELIACommandAttribute : Attribute
    {
        public VELDELIACommandAttribute(string commandName, int availability, string tabName, string panelName)
        {
            ToolCode = commandName;
            AccessLevel = (EAccessLevel)availability;
            TabName = tabName;
            PanelName = panelName;
        }

        public string ToolCode { get; }
        public EAccessLevel AccessLevel { get; }
        public string TabName { get; }
        public string PanelName { get; }
    }

    /// <summary>
    /// Pairs a window (or view) with the view model it shows.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ViewForAttribute : Attribute
    {
        public ViewForAttribute(Type viewModelType)
        {
            ViewModelType = viewModelType;
        }

        public Type ViewModelType { get; }
    }
}
