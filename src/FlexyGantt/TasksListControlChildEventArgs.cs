/*
 * Event data that carries one TaskItemControl, set in the constructor and read-only to other code.
 */
using System;

namespace MelleRa.Windows.Controls.FlexyGantt
{
	public class TasksListControlChildEventArgs : EventArgs
	{
		public TaskItemControl TaskItemControl { get; private set; }

		public TasksListControlChildEventArgs(TaskItemControl tic)
		{
			this.TaskItemControl = tic;
		}
	}
}
