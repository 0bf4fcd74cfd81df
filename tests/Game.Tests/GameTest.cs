using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Every test starts from an empty engine (no objects, no queued work, time 0) with its own
    /// data folder, and captures what the stand-ins write.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly StringWriter output = new StringWriter();
        protected readonly string dataPath;

        protected GameTest()
        {
            dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dataPath);
            Engine.Reset();
            BasePopup.listBasePopup.Clear();
            Engine.Output = TextWriter.Synchronized(output);
        }

        public virtual void Dispose()
        {
            Engine.Reset();
            Engine.Output = Console.Out;
            try { Directory.Delete(dataPath, true); } catch (IOException) { }
        }

        protected string Output { get { return output.ToString(); } }
    }
}
