// Stands in for the Dummiesman OBJ loader plug-in: parses the .obj on a worker thread, builds the object on the main thread.
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading.Tasks;
using Assets.ObjImporter.Scripts.Core;
using UnityEngine;

namespace Dummiesman
{
    public class OBJLoader : MonoBehaviour
    {
        // onProgressElapsedSeconds gets the whole seconds elapsed while loading; onLoaded the new root object (not under this one).
        public void LoadAsync(string path, Action<int> onProgressElapsedSeconds, Action<GameObject> onLoaded)
        {
            StartCoroutine(Load(path, onProgressElapsedSeconds, onLoaded));
        }

        IEnumerator Load(string path, Action<int> onProgress, Action<GameObject> onLoaded)
        {
            var clock = Stopwatch.StartNew();
            var task = Task.Run(() => ObjModel.Parse(path, null));
            int reported = -1;
            while (!task.IsCompleted)
            {
                int s = (int)clock.Elapsed.TotalSeconds;
                if (s != reported) { reported = s; onProgress?.Invoke(s); }
                yield return null;
            }
            if (task.IsFaulted)
            {
                UnityEngine.Debug.LogError("OBJLoader: " + task.Exception.GetBaseException().Message);
                yield break;
            }
            var go = task.Result.Build();
            onLoaded?.Invoke(go);
        }
    }
}
