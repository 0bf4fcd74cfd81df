/*
 * RunAsync runs work on a thread pool thread and logs its exceptions. That work hands results back
 * through QueueOnMainThread, and Update runs them on the main thread each frame.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>
/// 작업 스레드에서 일을 돌리고, 결과를 메인 스레드(Update)에서 처리하기 위한 큐.
/// </summary>
public class Loom : Singleton<Loom>
{
    List<Action> listAction = new List<Action>();
    List<Action> listCurrentAction = new List<Action>();

    public void RunAsync(Action action)
    {
        ThreadPool.QueueUserWorkItem(_ =>
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        });
    }

    public void QueueOnMainThread(Action action)
    {
        lock (listAction)
        {
            listAction.Add(action);
        }
    }

    void Update()
    {
        lock (listAction)
        {
            // The queue is copied out under the lock, so actions run unlocked and may queue more,
            // which then run next frame.
            listCurrentAction.Clear();
            listCurrentAction.AddRange(listAction);
            listAction.Clear();
        }

        foreach (Action action in listCurrentAction)
        {
            action();
        }
    }
}
