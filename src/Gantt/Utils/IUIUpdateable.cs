/*
 * Lets a component refresh its UI either in part, keyed by a tag, or fully.
 */
namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public interface IUIUpdateable
    {
        void PartialUpdate(object tag);
        void TotalUpdate();
    }
}
