/*
 * Collects the fields of a craft upload, fills them from a saved car and its computed parameters,
 * checks the user-entered parts and packs everything into a WWWForm. Callers set description,
 * tags, username, ids, version, platform and the thumbnail directly, because neither Populate
 * overload touches them. Validate should pass before BuildQueryForm is called, since building
 * encodes the thumbnail and a null texture fails there. Numeric values are kept as strings so they
 * go straight into form fields.
 */
using UnityEngine;
using System.Collections.Generic;

public class CraftDataForm
{
    /// <summary>
    /// Keys under which BuildQueryForm posts each value.
    /// </summary>
    private const string PARAM_KEY = "key";
    private const string PARAM_CRAFT_THEME_KEY = "craft_theme_key";
    private const string PARAM_TITLE = "title";
    private const string PARAM_DESCRIPTION = "description";
    private const string PARAM_TAGS = "tags";
    private const string PARAM_LENGTH = "length";
    private const string PARAM_WIDTH = "width";
    private const string PARAM_HEIGHT = "height";
    private const string PARAM_WEIGHT = "weight";
    private const string PARAM_OFFENSE = "offense";
    private const string PARAM_DEFENSE = "defense";
    private const string PARAM_TOUGHNESS = "toughness";
    private const string PARAM_THRUST = "thrust";
    private const string PARAM_OUTPUT = "output";
    private const string PARAM_COST_MONEY = "cost_money";
    private const string PARAM_COST_GOLD = "cost_gold";
    private const string PARAM_NUMBER_OF_BLOCKS = "number_of_blocks";
    private const string PARAM_USERNAME = "username";
    private const string PARAM_CONTENT = "content";
    private const string PARAM_THUMBNAIL = "thumbnail";
    private const string PARAM_UDID = "udid";
    private const string PARAM_USER_ID = "user_id";
    private const string PARAM_APP_VERSION = "app_version";
    private const string PARAM_PLATFORM = "platform";

    /// <summary>
    /// Limits used by the Validate methods, counted with string.Length.
    /// </summary>
    public const int MAX_TITLE_LENGTH = 30;
    public const int MAX_DESCRIPTION_LENGTH = 400;
    public const int MAX_TAG_LENGTH = 15;
    public const int MAX_TAG_NUM = 5;
    public const int MAX_USERNAME_LENGTH = 15;

    /// <summary>
    /// Fields start as empty strings so the Length checks and AddField calls do not meet null
    /// unless a caller assigns it.
    /// </summary>
    public string title = string.Empty;
    public string description = string.Empty;
    public List<string> tags = new List<string>();
    public string length = string.Empty;
    public string width = string.Empty;
    public string height = string.Empty;
    public string weight = string.Empty;
	public string offense = string.Empty;
    public string defense = string.Empty;
    public string toughness = string.Empty;
    public string thrust = string.Empty;
    public string output = string.Empty;
    public string costMoney = string.Empty;
    public string costGold = string.Empty;
    public string numberOfBlocks = string.Empty;
    public string username = string.Empty;
    public string userId = string.Empty;
    public string udid = string.Empty;
    public string appVersion = string.Empty;
    public string platform = string.Empty;

    public Texture2D thumbnailTexture;
    public byte[] content;
    
    public CraftDataForm() 
    {
        
    }
    
    public void Populate(CarEntity entity)
    {
        // Copies only the name and the raw build bytes; the statistics come from the CarParameter
        // overload.
        title = entity.name;
        content = entity.data;
        
    }
    
    public void Populate(CarParameter parameter)
    {
        // Each value is converted with default ToString formatting, and the gem cost is stored in
        // costGold.
        length =  parameter.LengthCentimeter.ToString();
        width = parameter.WidthCentimeter.ToString();
        height = parameter.HeightCentimeter.ToString();
        weight = parameter.WeightKilogram.ToString();
        offense = parameter.OffenseInt.ToString();
        defense = parameter.DefenseInt.ToString();
        toughness = parameter.ToughnessInt.ToString();
        thrust = parameter.ThrustInt.ToString();
        output = parameter.OutputInt.ToString();
        numberOfBlocks = parameter.NumOfBlock.ToString();
        costMoney = parameter.CostMoney.ToString();
        costGold = parameter.CostGem.ToString();
    }
    
    public bool Validate()
    {
        // && stops at the first failing check, so the later checks are skipped.
        if ( ValidateTitle() && ValidateDescription() && ValidateTags() && ValidateUsername() && ValidateThumbnailTexture() )
        {
            return true;
        }
        return false;
    }
    
    public bool ValidateTitle()
    {
        // A title needs 1 to 30 characters, so an empty title fails.
        if ( title.Length > 0 && title.Length <= MAX_TITLE_LENGTH)
        {
            return true;
        }
        return false;
    }
    
    public bool ValidateDescription()
    {
        // An empty description is allowed.
        if ( description.Length <= MAX_DESCRIPTION_LENGTH)
        {
            return true;
        }
        return false;
    }
    
    public bool ValidateTags()
    {
        bool isValid = true;
        // An empty tag list is valid; every tag is checked, and one tag over 15 characters makes
        // the whole list invalid.
        foreach(var tag in tags)
        {
            if ( tag.Length > MAX_TAG_LENGTH )
            {
                isValid = false;
            }
        }

        return isValid;
    }
    
    public bool ValidateThumbnailTexture()
    {
        if ( thumbnailTexture != null )
        {
            return true;
        }
        return false;
        
    }
    
    public bool ValidateUsername()
    {
        // A username needs 1 to 15 characters.
        if (username.Length <= MAX_USERNAME_LENGTH && username.Length > 0)
        {
            return true;
        }
        return false;
    }
    
    public WWWForm BuildQueryForm()
    {
        WWWForm form = new WWWForm();
        
        form.AddField(PARAM_TITLE, title);
        form.AddField(PARAM_DESCRIPTION, description);
        
        // Each tag is added as its own field under the same "tags" key, so the tags are posted as
        // a repeated field.
        foreach(string tag in tags)
        {
            form.AddField(PARAM_TAGS, tag);
        }
        
        form.AddField(PARAM_LENGTH, length);
        form.AddField(PARAM_WIDTH, width);
        form.AddField(PARAM_HEIGHT, height);
        form.AddField(PARAM_WEIGHT, weight);
        form.AddField(PARAM_OFFENSE, offense);
        form.AddField(PARAM_DEFENSE, defense);
        form.AddField(PARAM_OUTPUT, output);
        form.AddField(PARAM_THRUST, thrust);
        form.AddField(PARAM_TOUGHNESS, toughness);
        form.AddBinaryData(PARAM_CONTENT, content);
        // EncodeToJPG needs a non-null texture, which is what ValidateThumbnailTexture checks.
        form.AddBinaryData(PARAM_THUMBNAIL, thumbnailTexture.EncodeToJPG());
        form.AddField(PARAM_COST_MONEY, costMoney);
        form.AddField(PARAM_COST_GOLD, costGold);
        form.AddField(PARAM_NUMBER_OF_BLOCKS, numberOfBlocks);
        form.AddField(PARAM_UDID, udid);
        form.AddField(PARAM_USER_ID, userId);
        form.AddField(PARAM_USERNAME, username);
        form.AddField(PARAM_APP_VERSION, appVersion);
        form.AddField(PARAM_PLATFORM, platform);
        
        return form;
    }
    
}
