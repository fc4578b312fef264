using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Threading.Tasks;
using System;

namespace ConConnect.Services
{
    /// <summary>
    /// The saved-clipboard fields are static, so all instances share one snapshot. ClipboardText is
    /// per instance.
    /// </summary>
    public class CopyClipboard
    {
        public static IDataObject SavedClipboardObject;
        public static string SavedClipboardFormat;
        public static string SavedClipboardText;
        public static Image SavedClipboardImage;
        public static Stream SavedClipboardAudio;
        public static StringCollection SavedClipboardFileDropList;
        public string ClipboardText = string.Empty;
        public static void fetchSelectionToClipboard()
        {
            // Blocks the calling thread about 800 ms in total. SendWait sends Ctrl+C to whichever
            // window has focus.
            Thread.Sleep(400);
            SendKeys.SendWait("^c");
            Thread.Sleep(400);
        }

        /// <summary>
        /// Runs synchronously despite async. Clipboard access needs an STA thread, so one is
        /// started and joined. Errors are logged. On error or non-text it returns the
        /// previous ClipboardText, which starts empty.
        /// </summary>
        public async Task<string> getClipBoardValue()
        {
            Exception threadEx = null;
            // Start the child thread with the threaded procedure call.
            Thread readThread = new Thread(() => {
                try
                {
                    if (Clipboard.ContainsText())
                    {
                        //Get clipboard text
                        ClipboardText = Clipboard.GetText();
                    }
                    else
                    {
                        Logger.GenLogger.Info("Clipboard copy was not text");
                    }
                }
                catch (Exception ex)
                {
                    threadEx = ex;
                }
            });
            readThread.SetApartmentState(ApartmentState.STA);
            readThread.Start();
            readThread.Join();
            if (threadEx != null)
                Logger.GenLogger.Warn(threadEx, "Clipboard read failed");
            return ClipboardText;
        }

        /// <summary>
        /// Saves only the first matching format, in the order text, image, audio, file list. If
        /// none matches or the read fails, SavedClipboardFormat is null, so no earlier snapshot
        /// is restored.
        /// </summary>
        public async void StoreCurrentClipBoardValue()
        {
            Exception threadEx = null;
            // Start the child thread with the threaded procedure call.
            Thread readThread = new Thread(() => {
                SavedClipboardFormat = null;
                try
                {
                    if (Clipboard.ContainsText())
                    {
                        //Get clipboard text
                        SavedClipboardText = Clipboard.GetText();
                        SavedClipboardFormat = "text";
                    }
                    else if (Clipboard.ContainsImage())
                    {
                        SavedClipboardImage = Clipboard.GetImage();
                        SavedClipboardFormat = "image";
                    }
                    else if (Clipboard.ContainsAudio())
                    {
                        SavedClipboardAudio = Clipboard.GetAudioStream();
                        SavedClipboardFormat = "audiostream";
                    }
                    else if (Clipboard.ContainsFileDropList())
                    {
                        SavedClipboardFileDropList = Clipboard.GetFileDropList();
                        SavedClipboardFormat = "filedroplist";
                    }
                }
                catch (Exception ex)
                {
                    threadEx = ex;
                }
            });
            readThread.SetApartmentState(ApartmentState.STA);
            readThread.Start();
            readThread.Join();
            if (threadEx != null)
                Logger.GenLogger.Warn(threadEx, "Clipboard store failed");
        }


        /// <summary>
        /// Clears first, so if no recognized format was saved the clipboard ends up empty.
        /// </summary>
        public async void RestoreCurrentClipBoardValue()
        {
            Exception threadEx = null;
            // Start the child thread with the threaded procedure call.
            Thread writeThread = new Thread(() => {
                try
                {
                    // Clear current clipboard content.
                    Clipboard.Clear();

                    // Check original clipboard status.
                    if (SavedClipboardFormat == "text")
                    {
                        Clipboard.SetText(SavedClipboardText);
                    }
                    else if (SavedClipboardFormat == "image")
                    {
                        Clipboard.SetImage(SavedClipboardImage);
                    }
                    else if (SavedClipboardFormat == "audiostream")
                    {
                        Clipboard.SetAudio(SavedClipboardAudio);
                    }
                    else if (SavedClipboardFormat == "filedroplist")
                    {
                        Clipboard.SetFileDropList(SavedClipboardFileDropList);
                    }
                }
                catch (Exception ex)
                {
                    threadEx = ex;
                }
            });
            writeThread.SetApartmentState(ApartmentState.STA);
            writeThread.Start();
            writeThread.Join();
            if (threadEx != null)
                Logger.GenLogger.Warn(threadEx, "Clipboard restore failed");
        }
    }
}
