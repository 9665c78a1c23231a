/*
 * Each call builds a path on BaseUrl, with escaped query values, and sends it. Most calls go
 * through WWWManager: GET for reads, POST with form fields and the auth pair for changes. Posting
 * a car sends its own WWW form and waits for it in a coroutine on this object. Every answer passes
 * through Read, which makes the typed response and sets IsSuccess, and then goes to the caller's
 * callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// The gallery server's client: lists of posted cars by page, one car by id, posting a car,
/// downloads, bookmarks and secret rewards. Answers are JSON; a request that fails, or whose
/// answer can't be read, gives a response that is not IsSuccess. The server's address is the
/// setting GALLERY_SERVER.
/// </summary>
public class CraftService : MonoSingleton<CraftService>
{
    /// <summary>
    /// This is read once, when the class first loads. Without the environment setting it is the
    /// local port 8080. It is public and static, so it can be set again before requests are made.
    /// </summary>
    public static string BaseUrl = Environment.GetEnvironmentVariable("GALLERY_SERVER") ?? "http://localhost:8080";

    /// <summary>
    /// WWWManager receives this pair with every Post. Get requests and AddCraftData do not send it.
    /// </summary>
    private const string AUTH_USERNAME = "YOUR_AUTH_USERNAME";
    private const string AUTH_PASSWORD = "YOUR_AUTH_PASSWORD";

    /// <summary>
    /// IncludeFields is needed because the response classes hold public fields, not properties.
    /// Case-insensitive names let "items" or "hasNext" fill Items and HasNext.
    /// </summary>
    private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };

    public class Response
    {
        public bool IsSuccess;
    }

    public class CraftDataListResponse : Response
    {
        public List<CraftDataItem> Items = new List<CraftDataItem>();
        /// <summary>
        /// HasNext and Cursor come from the list answer. The list methods send a cursor string as a
        /// query value.
        /// </summary>
        public bool HasNext;
        public string Cursor = string.Empty;
    }

    public class CraftDataOneResponse : Response
    {
        public CraftDataItem Item;
    }

    public class CraftDataAddResponse : Response
    {
    }

    public class SecretRewardResponse : Response
    {
        public long MoneyAmount;
        public long GoldAmount;
    }

    void Awake()
    {
        // Send runs its coroutine on this object, so the object must survive scene loads. If it
        // were destroyed, a pending add would never call back.
        DontDestroyOnLoad(gameObject);
    }

    public void GetNewCraftDataList(int count, string cursor, Action<CraftDataListResponse> callback)
    {
        // Escape turns a null cursor into an empty value, so a caller may pass null.
        Get("/api/craft/data/list/new?count=" + count + "&cursor=" + Escape(cursor), callback);
    }

    public void GetHotCraftDataList(int count, string cursor, Action<CraftDataListResponse> callback)
    {
        Get("/api/craft/data/list/hot?count=" + count + "&cursor=" + Escape(cursor), callback);
    }

    public void GetBookmarkCraftDataListByUdid(string udid, int count, string cursor, Action<CraftDataListResponse> callback)
    {
        Get("/api/craft/bookmark/list?udid=" + Escape(udid) + "&count=" + count + "&cursor=" + Escape(cursor), callback);
    }

    public void GetCraftDataListByUdid(string udid, int count, string cursor, Action<CraftDataListResponse> callback)
    {
        Get("/api/craft/data/list/udid?udid=" + Escape(udid) + "&count=" + count + "&cursor=" + Escape(cursor), callback);
    }

    public void GetNewCraftDataOneById(string id, Action<CraftDataOneResponse> callback)
    {
        Get("/api/craft/data/one?id=" + Escape(id), callback);
    }

    public void AddCraftData(CraftDataForm form, Action<CraftDataAddResponse> callback)
    {
        // The form from BuildQueryForm goes straight into a new WWW, with no auth pair. Its answer
        // is read the same way as the others.
        Send(new WWW(BaseUrl + "/api/craft/data/add", form.BuildQueryForm()), callback);
    }

    public void AddDownloadCraft(string udid, CraftDataItem item, Action<Response> callback)
    {
        Post("/api/craft/download/add", new Dictionary<string, string> { { "udid", udid }, { "craft_id", item.id } }, callback);
    }

    /// <summary>
    /// IsSuccess when the player has bookmarked the craft.
    /// </summary>
    public void HasBookmarkCraft(string udid, CraftDataItem item, Action<Response> callback)
    {
        Get("/api/craft/bookmark/has?udid=" + Escape(udid) + "&craft_id=" + Escape(item.id), callback);
    }

    public void AddBookmarkCraft(string udid, CraftDataItem item, Action<Response> callback)
    {
        Post("/api/craft/bookmark/add", new Dictionary<string, string> { { "udid", udid }, { "craft_id", item.id } }, callback);
    }

    public void DeleteBookmarkCraft(string udid, CraftDataItem item, Action<Response> callback)
    {
        Post("/api/craft/bookmark/delete", new Dictionary<string, string> { { "udid", udid }, { "craft_id", item.id } }, callback);
    }

    public void ReceiveSecretReward(string udid, string code, Action<SecretRewardResponse> callback)
    {
        Post("/api/secret/reward/receive", new Dictionary<string, string> { { "udid", udid }, { "code", code } }, callback);
    }

    void Get<T>(string path, Action<T> callback) where T : Response, new()
    {
        WWWManager.Instance.RequestGet(BaseUrl + path, www => callback(Read<T>(www)));
    }

    void Post<T>(string path, Dictionary<string, string> fields, Action<T> callback) where T : Response, new()
    {
        WWWManager.Instance.RequestPost(BaseUrl + path, fields, AUTH_USERNAME, AUTH_PASSWORD, www => callback(Read<T>(www)));
    }

    void Send<T>(WWW www, Action<T> callback) where T : Response, new()
    {
        StartCoroutine(Wait(www, callback));
    }

    IEnumerator Wait<T>(WWW www, Action<T> callback) where T : Response, new()
    {
        // Yielding a WWW waits until the request has finished, whether it succeeded or failed.
        yield return www;
        callback(Read<T>(www));
    }

    static T Read<T>(WWW www) where T : Response, new()
    {
        // A transport error gives a fresh T, so IsSuccess is false and every field keeps its
        // default.
        if (!string.IsNullOrEmpty(www.error))
        {
            return new T();
        }
        try
        {
            // An empty body counts as success with default fields, which suits answers that carry
            // no data.
            T response = www.bytes.Length > 0 ? JsonSerializer.Deserialize<T>(www.text, jsonOptions) : new T();
            response.IsSuccess = true;
            return response;
        }
        catch (JsonException)
        {
            return new T();
        }
    }

    static string Escape(string value)
    {
        // A null value becomes empty, and reserved characters are percent-encoded: "a b&c" becomes
        // "a%20b%26c".
        return Uri.EscapeDataString(value ?? string.Empty);
    }
}
