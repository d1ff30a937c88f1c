using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a fresh scene and an empty persistent folder; static singletons outlive
/// a scene, so the tests run one at a time.
/// </summary>
public abstract class GameTest : IDisposable
{
    static readonly string Data = Path.Combine(Path.GetTempPath(), "toma-tests-" + Environment.ProcessId);

    protected GameTest()
    {
        PlayerLoop.Reset();
        if (Directory.Exists(Data)) Directory.Delete(Data, true);
        Application.persistentDataPath = Data;
    }

    public virtual void Dispose()
    {
        PlayerLoop.Reset();
    }
}
