using System;
using System.IO;
using UnityEngine;
using Xunit;

// Engine state is global: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty engine with its own settings folder and a captured log.</summary>
public abstract class GameTest : IDisposable
{
    protected readonly StringWriter Log = new StringWriter();

    protected GameTest()
    {
        Engine.Reset();
        Engine.Output = Log;
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Application.persistentDataPath);
    }

    public void Dispose()
    {
        Engine.Reset();
        Directory.Delete(Application.persistentDataPath, true);
    }
}
