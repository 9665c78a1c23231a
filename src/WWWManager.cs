/*
 * GET and POST requests are WWW objects awaited in a coroutine, which calls back once the request
 * ends, whether it succeeded or failed. Cached pictures are stored in temporaryCachePath under a
 * hash of their URL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// HTTP requests that call back when answered: plain GETs, posts with Basic authentication, and
/// pictures kept in the cache folder.
/// </summary>
public class WWWManager : MonoSingleton<WWWManager>
{
    void Awake()
    {
        // Keeps the object alive across scene loads, so requests in flight are not cut off by a
        // scene change.
        DontDestroyOnLoad(gameObject);
    }

    public void RequestGet(string url, Action<WWW> callback)
    {
        StartCoroutine(Request(new WWW(url), callback));
    }

    /// <summary>
    /// A picture fetched once is read from the cache folder afterwards; a failed fetch gives null.
    /// </summary>
    public void RequestTextureWithCache(string url, Action<Texture2D> callback)
    {
        // The file name is the uppercase SHA-1 hex of the URL: 40 characters plus ".img".
        string path = Path.Combine(Application.temporaryCachePath, CacheName(url));
        if (File.Exists(path))
        {
            // LoadImage resizes this 1x1 texture to the picture's real size.
            Texture2D cached = new Texture2D(1, 1);
            cached.LoadImage(File.ReadAllBytes(path));
            // A cache hit calls back before this method returns. A miss calls back in a later
            // frame.
            callback(cached);
            return;
        }
        RequestGet(url, (WWW www) => {
            // A failed fetch writes nothing, so the next request for the URL tries the network
            // again.
            if (!string.IsNullOrEmpty(www.error))
            {
                callback(null);
                return;
            }
            File.WriteAllBytes(path, www.bytes);
            callback(www.texture);
        });
    }

    public void RequestPost(string url, Dictionary<string, string> fields, string username, string password, Action<WWW> callback)
    {
        // Forwards with an empty file set, so only text fields are posted.
        RequestPost(url, fields, new Dictionary<string, byte[]>(), username, password, callback);
    }

    public void RequestPost(string url, Dictionary<string, string> fields, Dictionary<string, byte[]> files, string username, string password, Action<WWW> callback)
    {
        WWWForm form = new WWWForm();
        foreach (KeyValuePair<string, string> field in fields)
        {
            form.AddField(field.Key, field.Value);
        }
        foreach (KeyValuePair<string, byte[]> file in files)
        {
            // The field key is also used as the uploaded file's name.
            form.AddBinaryData(file.Key, file.Value, file.Key);
        }
        // Username "a" and password "b" give "a:b", which encodes to "Basic YTpi".
        form.headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(username + ":" + password));
        StartCoroutine(Request(new WWW(url, form), callback));
    }

    /// <summary>
    /// The status line and headers of an answer, one "NAME: value" a line.
    /// </summary>
    public string ResponseHeader(WWW www)
    {
        var text = new StringBuilder();
        foreach (KeyValuePair<string, string> header in www.responseHeaders)
        {
            text.Append(header.Key).Append(": ").Append(header.Value).Append('\n');
        }
        return text.ToString();
    }

    IEnumerator Request(WWW www, Action<WWW> callback)
    {
        // Yielding a WWW resumes the coroutine once the request has finished.
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("Request failed: " + www.url + " " + www.error);
        }
        callback(www);
    }

    static string CacheName(string url)
    {
        return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url))) + ".img";
    }
}
