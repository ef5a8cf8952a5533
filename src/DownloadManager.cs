/*
 * Keeps a list of WWW downloads and polls them each frame. Download starts a request with a
 * cache-busting t= query, but stores the url without it. On completion, Update passes the error,
 * the stored url and the WWW object to the callback and drops the task. While a task is still
 * running, Update fires a DownloadingFileProgress event with that url and the fraction done.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DownloadManager : MonoBehaviour 
{
    public class Task
    {
        public DownloadCallback callback;
        public string url;
        public WWW www;
    }

    private List<Task> tasks = new List<Task>();

    public DownloadManager()
    {
        instance = this;
    }

    static DownloadManager instance = null;
    public static DownloadManager Ins
    {
        get
        {
            return instance;
        }
    }

    public void Download(string url0, DownloadCallback callback)
    {
        // For example, url0 "x/a.zip" is requested as "x/a.zip?t=<UtcNow ticks>".
        string url = string.Format("{0}?t={1}", url0, System.DateTime.UtcNow.Ticks);
        Task task = new Task();
        task.callback = callback;
        task.url = url0;
        task.www = new WWW(url);
        tasks.Add(task);
    }

    void Update()
    {
        int count = tasks.Count;
        if (count == 0)
        {
            return;
        }

        // Iterates backwards so that RemoveAt does not shift tasks that have not been checked yet.
        for (int i = count - 1; i >= 0; --i)
        {
            Task task = tasks[i];
            if (task.www.isDone)
            {
                task.callback(task.www.error, task.url, task.www);
                tasks.RemoveAt(i);
            }
            else
            {
                Eventer.Fire("DownloadingFileProgress", new object[] { task.url, task.www.progress });
            }
        }
    }
}
