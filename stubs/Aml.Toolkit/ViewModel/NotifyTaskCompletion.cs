// Stand-in for the toolkit library (Aml.Toolkit), which no registry here serves: working replacement of its task watcher.
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Aml.Toolkit.ViewModel.Commands
{
    /// <summary>
    /// Watches a task for the views: tells whether it runs and when it has completed, however it ends.
    /// </summary>
    public class NotifyTaskCompletion<TResult> : INotifyPropertyChanged
    {
        public NotifyTaskCompletion(Task<TResult> task)
        {
            Task = task;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// What the task does, for the views.
        /// </summary>
        public string Info { get; set; }

        public bool IsCompleted => Task.IsCompleted;

        public bool IsNotCompleted => !Task.IsCompleted;

        public bool IsRunning => Task.Status == TaskStatus.Running;

        public Task<TResult> Task { get; }

        /// <summary>
        /// Announces the task's state again.
        /// </summary>
        public void Refresh()
        {
            foreach (var name in new[] { nameof(IsRunning), nameof(IsNotCompleted), nameof(IsCompleted) })
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Announces the state once the task has completed.
        /// </summary>
        public async void WatchTask()
        {
            try
            {
                await Task;
            }
            catch (Exception)
            {
                // A failed task has completed too; its state is announced below.
            }
            Refresh();
        }
    }
}
