// Stand-in for Unity's UnityEngine.ResourceManagement.AsyncOperations (the handle Addressables returns): not Unity's
// code, written from the game's calls. Its work runs once on the main loop (posted at creation); awaiting Task
// resumes there too. A failed operation logs its error and gives a default Result, as Unity's does.
using System;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    public class AsyncOperationHandle<TObject>
    {
        readonly TaskCompletionSource<TObject> source = new TaskCompletionSource<TObject>();
        Func<TObject> work;

        internal AsyncOperationHandle(Func<TObject> work) { this.work = work; Engine.Post(Run); }

        public TObject Result { get; private set; }
        public AsyncOperationStatus Status { get; private set; }
        public Task<TObject> Task => source.Task;
        /// <summary>Runs the work now, if it has not run yet (a baker loads this way), and gives its Result.</summary>
        public TObject WaitForCompletion() { Run(); return Result; }

        void Run()
        {
            if (work == null) return;
            var w = work; work = null;
            try { Result = w(); Status = AsyncOperationStatus.Succeeded; }
            catch (Exception ex) { Status = AsyncOperationStatus.Failed; Debug.LogError($"[Addressables] {ex.Message}"); }
            source.TrySetResult(Result);
        }
    }
}
