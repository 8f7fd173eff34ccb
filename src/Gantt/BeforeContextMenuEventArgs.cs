namespace MelleRa.Windows.Controls.Gantt
{
    using System.ComponentModel;
    using System.Windows.Controls;
    using System.Windows.Input;

    using MelleRa.Windows.Controls.Gantt.View;

    /// <summary>
    /// Event passed as argument to context menu opening eevnt handlers.
    /// </summary>
    public class BeforeContextMenuEventArgs : CancelEventArgs
    {
        public ContextMenu ContextMenu { get; private set; }

        /// <summary>
        /// Context for which the context menu is being opened (eg: Task or Dependency).
        /// </summary>
        public ContextMenuType ContextMenuType { get; private set; }

        /// <summary>
        /// In case type != ContextMenuType.BackgroundArea, the context whose menu is about to open.
        /// </summary>
        public object Context { get; private set; }

        /// <summary>
        /// The mouse event that triggered the menu, for example to read its position.
        /// </summary>
        public MouseButtonEventArgs MouseButtonEventArgs { get; private set; }

        /// <summary>
        /// Every value is fixed at construction; handlers can set Cancel from CancelEventArgs.
        /// </summary>
        public BeforeContextMenuEventArgs(ContextMenu cm, ContextMenuType type, object context, MouseButtonEventArgs mbea)
        {
            this.ContextMenu = cm;
            this.ContextMenuType = type;
            this.Context = context;
            this.MouseButtonEventArgs = mbea;
        }
    }
}
