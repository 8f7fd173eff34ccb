/*
 * Keeps one view for each dependency in the model, keyed by the dependency held in the view's
 * DataSource, and follows changes to the model's Dependencies collection. A Reset rebuilds the
 * whole list. Removed dependencies have their views removed and disposed, and added ones get a new
 * view tied to the activity views list and the chart.
 */
using System.Collections.Specialized;
using MelleRa.Windows.Controls.Gantt.View;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt
{
    public class GanttFlatDependenciesList : LookUpList<IActivityDependency, IDependencyView>
   {
      private GanttFlatActivitiesList activityViewsList;
      private GanttControl chart;
      private IGanttModel model;

      public GanttFlatDependenciesList(IGanttModel model, GanttFlatActivitiesList activityViewsList, GanttControl chart)
      {
         this.activityViewsList = activityViewsList;
         this.chart = chart;
         this.model = model;
         CreateFromModel(model);
         this.model.Dependencies.CollectionChanged += new NotifyCollectionChangedEventHandler(Dependencies_CollectionChanged);
      }

      protected override IActivityDependency GetKeyFromValue(IDependencyView value)
      {
         // A view whose DataSource is not an IActivityDependency gives a null key.
         return value.DataSource as IActivityDependency;
      }

      void Dependencies_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         if (e.Action == NotifyCollectionChangedAction.Reset)
         {
            // A Reset carries no item lists, so the list is rebuilt from the model's current
            // dependencies.
            CreateFromModel(model);
            return;
         }
         if (e.OldItems != null)
         {
            foreach (IActivityDependency item in e.OldItems)
            {
               // A dependency that has no view is skipped rather than causing an exception. A
               // dropped view is disposed, so it stops following the linked tasks.
               if (ContainsKey(item))
               {
                  IDependencyView view = this[item];
                  Remove(view);
                  view.Dispose();
               }
            }
         }
         if (e.NewItems != null)
         {
            foreach (IActivityDependency item in e.NewItems)
            {
               Add(CreateNew(item));
            }
         }
      }

      private void CreateFromModel(IGanttModel model)
      {
         // Views are disposed before Clear, the same as on the removal path, so a rebuild leaves
         // no old view still attached.
         foreach (var view in this)
         {
            view.Dispose();
         }
         Clear();
         foreach (var dep in model.Dependencies)
         {
            Add(CreateNew(dep));
         }
      }

      private GanttDependencyView CreateNew(IActivityDependency dep)
      {
         return new GanttDependencyView(dep, activityViewsList, chart);
      }
   }
}
