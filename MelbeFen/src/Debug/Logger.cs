/*
 * Keeps the latest 60 timestamped log lines in a shared, locked list and also passes each entry to
 * ToolBase.LogWindow.AddLog. Text rebuilds one string from the list with the newest line first.
 */
using System.Collections.Generic;
using UnityEngine;

using System;

namespace MelbeFen.Debug
{
    public class Logger
    {
        /// <summary>
        /// Each entry is put in front of the others, so entries A, B and C added in that order read
        /// C, B, A, each followed by a newline.
        /// </summary>
        public static string Text
        {
            get
            {
                if (mDirty)
                {
                    lock (mLogBuffer)
                    {
                        mContent = "";
                        foreach (var log in mLogBuffer)
                        {
                            mContent = log + "\n" + mContent;
                        }
                    }
                }

                return mContent;
            }
        }

        static private string mContent = "";
        static private bool mDirty = false;

        static public void AddLog(string label, object msg)
        {
            ToolBase.LogWindow.AddLog(label, msg);

            var content = System.DateTime.Now.ToString("[HH:mm:ss]") + "[" + label + "] " + msg.ToString();

            lock (mLogBuffer)
            {
                // Once the list holds 60 entries, the oldest is dropped before the new one is
                // added, so Count never goes past the initial capacity and the list never grows.
                if (mLogBuffer.Count > mLogBuffer.Capacity - 1)
                {
                    mLogBuffer.RemoveAt(0);
                }

                mLogBuffer.Add(content);
                mDirty = true;
            }
        }
        static List<string> mLogBuffer = new List<string>(60);
    }
}
