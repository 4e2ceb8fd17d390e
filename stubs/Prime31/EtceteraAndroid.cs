// Stand-in for Prime31's Etcetera plugin for Android (EtceteraAndroid, EtceteraAndroidManager): prompts report cancelled on the next frame, the rest prints what it would do.
using System;
using System.IO;
using UnityEngine;

namespace Prime31
{
    public class EtceteraAndroidManager
    {
        public static event Action albumChooserCancelledEvent;
        public static event Action<string> albumChooserSucceededEvent;
        public static event Action photoChooserCancelledEvent;
        public static event Action<string> photoChooserSucceededEvent;

        internal static void albumChooserCancelled()
        {
            if (albumChooserCancelledEvent != null)
                albumChooserCancelledEvent();
        }

        internal static void photoChooserCancelled()
        {
            if (photoChooserCancelledEvent != null)
                photoChooserCancelledEvent();
        }
    }

    public class EtceteraAndroid
    {
        private static int promptsOpen;
        private static readonly Func<bool> promptPending = () => promptsOpen > 0;

        public static void speak(string text)
        {
            Engine.Log("[Prime31] speak: " + text);
        }

        public static void shareWithNativeShareIntent(string text, string subject, string chooserText, string fullPathToImage = null)
        {
            Engine.Log("[Prime31] share \"" + chooserText + "\": " + text);
        }

        public static void promptToTakePhoto(string name)
        {
            Engine.Log("[Prime31] camera prompt for " + name + ": cancelled");
            NextFrame(EtceteraAndroidManager.photoChooserCancelled);
        }

        public static void promptForPictureFromAlbum(string name)
        {
            Engine.Log("[Prime31] album prompt for " + name + ": cancelled");
            NextFrame(EtceteraAndroidManager.albumChooserCancelled);
        }

        /// <summary>
        /// Empty body: the file is left as it is, where the plugin rescales the image at the path
        /// by scale.
        /// </summary>
        public static void scaleImageAtPath(string pathToImage, float scale)
        {
        }

        public static Texture2D textureFromFileAtPath(string filePath)
        {
            if (!File.Exists(filePath))
                return null;
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(File.ReadAllBytes(filePath));
            return texture;
        }

        // The chooser answers after the caller has subscribed to its events, as the phone does.
        private static void NextFrame(Action answer)
        {
            if (!Engine.Pending.Contains(promptPending))
                Engine.Pending.Add(promptPending);
            promptsOpen++;
            Action tick = null;
            tick = () =>
            {
                Engine.FrameTick -= tick;
                promptsOpen--;
                answer();
            };
            Engine.FrameTick += tick;
        }
    }
}
