using System;

/// <summary>
/// Convenience class to help with the conversion of the Encoding efforts with the iCloud document result.
/// </summary>
public class iCloudDocument
{
	public byte[] Content;
	public string DocumentName = string.Empty;

	/// <summary>
	/// Initializes a new instance of the <see cref="iCloudDocument"/> class.
	/// </summary>
	/// <param name="documentName">The document name, as found in the work folder.</param>
	/// <param name="content">Base64 encoded data.</param>
	public iCloudDocument (string documentName, string content)
	{
		// content must be valid Base64 or FromBase64String throws.
		this.DocumentName = documentName;
		this.Content = System.Convert.FromBase64String(content);
	}

	public bool HasContent {
		get {
            // Content is set in the only constructor, so it is non-null after construction.
            if (this.Content.Length == 0) {
                return false;
            }
            return true;
		}
	}
}

/// <summary>
/// Convenience class for retrieving iCloudDocuments for game logic consumption.
/// </summary>
public class iCloudDocumentResult
{
	/// <summary>
	/// Document may be null when the result reports failure; read IsSucceeded first.
	/// </summary>
	protected iCloudDocument document;
	protected bool isSucceeded = true;
	
	public iCloudDocumentResult (bool success, iCloudDocument doc)
	{
		this.isSucceeded = success;
		this.document = doc;
	}

	public bool IsSucceeded {
		get {
			return this.isSucceeded;
		} 
	}

	public iCloudDocument Document {
		get {
			return this.document;
		} 
	}
}
