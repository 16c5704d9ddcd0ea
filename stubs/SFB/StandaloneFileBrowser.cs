// Stand-in for StandaloneFileBrowser (SFB, native file dialogs, outside library, not rebuilt here):
// the panels this project calls. There is no native dialog: each panel takes the next answer that the
// host queued (its `pick` command); with no answer queued the dialog is cancelled.
using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        // Stand-in only (not SFB API): the paths the user picks, one entry a dialog, oldest first; an
        // empty entry is a cancel.
        public static readonly ConcurrentQueue<string[]> Answers = new ConcurrentQueue<string[]>();

        static string[] Next(string kind, string title, bool multiselect)
        {
            if (!Answers.TryDequeue(out var answer) || answer == null)
            {
                answer = Array.Empty<string>();
            }
            // A native dialog answers full paths.
            answer = Array.ConvertAll(answer, System.IO.Path.GetFullPath);
            if (!multiselect && answer.Length > 1)
            {
                answer = new[] { answer[0] };
            }
            Debug.Log(kind + " \"" + title + "\": " + (answer.Length == 0 ? "cancelled" : string.Join(", ", answer)));
            return answer;
        }

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            return Next("Open file dialog", title, multiselect);
        }

        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            return Next("Open file dialog", title, multiselect);
        }

        public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            return Next("Open folder dialog", title, multiselect);
        }

        // A cancelled save dialog gives an empty string.
        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            var answer = Next("Save file dialog", title, false);
            return answer.Length == 0 ? "" : answer[0];
        }
    }
}
