using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Ionic.Zip;

using Platform.Logging;

/// <summary>
///  Holds profile pics in memory and if they are not in memory but on disk
///  then they will be loaded into memory. If not able to be loaded they 
///  are downloaded from the internet
/// </summary>
class ProfilePicCache
{
    /// <summary>
    /// One queued request; the callback is invoked exactly once with the texture or null.
    /// </summary>
    struct ImageData
    {
        public string name;
        public string imagePath;
        public Action<Texture2D> callback;
        
        public ImageData(string a_name, string a_imagePath, Action<Texture2D> a_callback)
        {
            name = a_name;
            imagePath = a_imagePath;
            callback = a_callback;
        }
    }
    
    /// <summary>
    /// Requests are served one at a time in arrival order by a single ProcessQueue coroutine.
    /// </summary>
    private static Queue<ImageData> imageQueue = new Queue<ImageData>();
    /// <summary>
    /// Guards against starting a second processor; it is reset only when the queue drains.
    /// </summary>
    static bool m_queueProcessorRunning = false;

    /// <summary>
    /// Holds loaded images that are on the disk
    /// </summary>
    private static Dictionary<string, Texture2D> m_localImages = new Dictionary<string, Texture2D>();

    /// <summary>
    /// Cause it would take an infinite amount of memory to cache every images
    /// we clear it so if the user is in the game for a week it will trigger a clear
    /// </summary>
    public static void ClearCache()
    {
        // Deletes only the disk files; textures already held in m_localImages stay in memory.
        Directory.Delete(CacheDirectory, true);
    }

    /// <summary>
    /// Holds the location for all the cache files
    /// </summary>
    public static string CacheDirectory
    {
        // Creates the directory on first access, so callers can write into the path immediately.
        get
        {
            string path = Path.Combine(OS.GetStableFilesDirectory(), "ImageCache");
            DirectoryInfo dir = new DirectoryInfo(path);

            if (!dir.Exists)
            {
                dir.Create();
            }

            return path;
        }
    }

    public static void GetImage(string a_name, string a_imagePath, Action<Texture2D> a_callback)
    {
        ImageData data = new ImageData(a_name, a_imagePath, a_callback);

        imageQueue.Enqueue(data);

        if (!m_queueProcessorRunning)
        {
            // Requests enqueued while the processor runs are picked up by its loop rather than
            // starting another.
            Runnable.Run(ProcessQueue(), "Helper.ProcessQueue");
        }
    }

    static IEnumerator ProcessQueue()
    {
        m_queueProcessorRunning = true;

        // Each load finishes before the next starts, so two requests for the same name never write
        // the file at the same time.
        while (imageQueue.Count > 0)
        {
            ImageData data = imageQueue.Dequeue();
            yield return Runnable.Run(LoadImageFromCacheOrDownload(data.name, data.imagePath, data.callback), "Helper.GetImage");
        }

        m_queueProcessorRunning = false;
    }

    /// <summary>
    /// Do't call this function outside of the class. Use ProfilePicCache.GetImage Helper instead to handle calls.
    /// Loads the specified image into the loaded images Dictionary and attempts to save it to disk if it 
    /// can't be found
    /// </summary>
    /// <param name="a_name">File name.</param>
    /// <param name="a_imagePath">A image path.</param>
    /// <param name="a_callback">Callback to retrieve the image when process completes.</param>
    private static IEnumerator LoadImageFromCacheOrDownload(string a_name, string a_imagePath, Action<Texture2D> a_callback)
    {

        // Empty name or URL completes immediately with null so the caller is never left waiting.
        if (string.IsNullOrEmpty(a_name) || string.IsNullOrEmpty(a_imagePath))
        {
            if (a_callback != null)
            {
                a_callback.Invoke(null);
            }

            yield break;
        }

        // The name is URL-escaped to form a file name, so the disk cache is keyed by name while
        // the memory cache is keyed by URL.
        string path = Path.Combine(CacheDirectory, WWW.EscapeURL(a_name) + ".png");
        DateTime imageCreationTime = DateTime.MinValue;
        Texture2D iconTexture = null;
        bool localFileExists = File.Exists(path);

        if (localFileExists)
        {
            imageCreationTime = File.GetLastWriteTimeUtc(path);
        }
        else
        {
            if (a_imagePath != null)
            {
                Dictionary<string, string> header = new Dictionary<string, string>();
                // With no local file the timestamp is still DateTime.MinValue, formatted as an RFC
                // 1123 date ("r").
                header.Add("If-Modified-Since", imageCreationTime.ToString("r"));

                OBMELIO.Request request = OBMELIO.RequestContents(a_imagePath, header: header);
                while (!request.isDone)
                {
                    yield return null;
                }

                if (request.Status == OBMELIO.Status.Success)
                {
                    iconTexture = request.texture;

                    if (iconTexture != null)
                    {
                        // Saving the image
                        byte[] pngTexture = iconTexture.EncodeToPNG();
                        File.WriteAllBytes(path, pngTexture);

                        m_localImages[a_imagePath] = iconTexture;
                    }
                }
            }

            // A failed download falls back to a texture already in memory for the same URL.
            if (iconTexture == null)
            {
                m_localImages.TryGetValue(a_imagePath, out iconTexture);
            }
        }

        // Didn't find the image in memory so we try to load it from disk
        if (iconTexture == null)
        {
            if (localFileExists)
            {
                if (!path.Contains(Uri.SchemeDelimiter))
                {
                    path = Uri.UriSchemeFile + Uri.SchemeDelimiter + path;
                }

                OBMELIO.Request request = OBMELIO.RequestContents(path);
                while (!request.isDone)
                {
                    yield return null;
                }

                if (request.Status == OBMELIO.Status.Success)
                {
                    iconTexture = request.texture;
                    m_localImages[a_imagePath] = iconTexture;
                }
            }
        }
        
        // Reached on every path after validation, with null when both disk and network failed.
        if (a_callback != null)
        {
            a_callback.Invoke(iconTexture);
        }
    }
}
