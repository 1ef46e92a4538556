using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: the engine stand-in is one world, so each test records what is logged while
/// it runs and destroys everything it built when it ends.
/// </summary>
public abstract class Scene : IDisposable
{
    protected readonly List<string> Log = new List<string>();
    protected readonly List<string> Errors = new List<string>();

    protected Scene()
    {
        Application.logMessageReceived += OnLog;
    }

    private void OnLog(string condition, string stackTrace, LogType type)
    {
        (type == LogType.Log ? Log : Errors).Add(condition);
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        Host.Clear();
    }
}
