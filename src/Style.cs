/*
 * Holds optional UI styling attributes that cascade through UIKit's style stack: fonts, sizes,
 * spacing, colors, color blocks, caps and wrap flags, and a sound id. Each attribute has a
 * nullable backing field filled by a chainable Set method. Its getter returns that field when it
 * is set, and otherwise calls UIKit.GetNextStyle and reads the same attribute on the style it
 * returns. The lookup recurses until a style has the value, or until the stack runs out and
 * GetNextStyle throws. The stack position is one static counter in UIKit, so a lookup chain must
 * begin from UIKit.GetFirstStyle or UIKit.ResetStyleNumber. Fonts and font materials are loaded
 * through Resources and cached in static dictionaries that every Style shares.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using System.Collections.Generic;

public class Style
{
    /// <summary>
    /// Set by UIKit.AddStyle to the registration key and used in the exception messages below, so a
    /// failed load names the style it came from.
    /// </summary>
    public string name;

    /// <summary>
    /// Cache of loaded font assets keyed by the full resource path, shared by all styles. A failed
    /// load stores null, so later reads of that path throw again without calling Resources.Load
    /// again.
    /// </summary>
    static Dictionary<string, TMP_FontAsset> fonts = new Dictionary<string, TMP_FontAsset>();
    static Dictionary<string, Material> fontMaterials = new Dictionary<string, Material>();
    /// <summary>
    /// These dictionaries are static and shared by every Style instance, so GetIntValue and its
    /// siblings find the same entry whichever style they are called on.
    /// </summary>
    static Dictionary<string, int> intValues = new Dictionary<string, int>();
    static Dictionary<string, float> floatValues = new Dictionary<string, float>();
    static Dictionary<string, UnityEngine.Color> colorValues = new Dictionary<string, UnityEngine.Color>();

    /// <summary>
    /// A null field here means the attribute is not set on this style, and the matching getter then
    /// defers to the next style in UIKit's stack.
    /// </summary>
    private string _fontPath;
    private string _fontMaterial;
    private UnityEngine.Color? _fontColor;
	private float? _fontSize;
	private int? _maxFontSize;
    private int? _minFontSize;
    private int? _buttonBorder;
    private float? _charSpacing;
    private float? _wordSpacing;
    private ColorBlock? _buttonColorBlock;
    private ColorBlock? _fontColorBlock;
    private ColorBlock? _iconColorBlock;
    private bool? _fontBold;
    private bool? _fontWrap;
    private bool? _fontSmallCaps;
    private bool? _fontAllCaps;
    private UnityEngine.Color? _backgroundColor;
    private UnityEngine.Color? _foregroundColor;
    private UnityEngine.Color? _toggleOnColor;
    private UnityEngine.Color? _counterToggleOnColor;
    private string _soundId;

    /// <summary>
    /// Factory for fluent setup, e.g. Style.New().SetFont(path).SetFontSize(32), before the result
    /// is registered with UIKit.AddStyle.
    /// </summary>
    public static Style New()
    {
        return new Style();
    }

    public TMPro.TMP_FontAsset font
    {
        get
        {
            TMPro.TMP_FontAsset val;
            // Reading fontPath can itself fall back to a lower style and advance UIKit's style
            // counter. The cache key is therefore the full prefixed path of whichever style
            // defines the font.
            string fontName = fontPath;
            if(!fonts.TryGetValue(fontName, out val))
            {
                val = Resources.Load<TMPro.TMP_FontAsset>(fontName);
                fonts[fontName] = val;
            }

            // Throws instead of returning null, so a missing asset is reported with the style name
            // and the path that failed.
            if(val == null)
            {
                throw new System.Exception("Font is null, style name = " + name + ", font path = " + fontName);
            }

            return val;
        }
    }

    /// <summary>
    /// Loads a font from another prefix: the given string replaces the SS.Get("font") prefix that
    /// fontPath adds, e.g. prefix "Alt/" with raw path "Body" loads "Alt/Body". The result shares
    /// the fonts cache with the font getter and is keyed by the combined path.
    /// </summary>
    public TMPro.TMP_FontAsset GetOverrideFont(string overrideFont)
    {
        TMPro.TMP_FontAsset val;
        string overrideFontPath = overrideFont + rawFontPath;
        if(!fonts.TryGetValue(overrideFontPath, out val))
        {
            val = Resources.Load<TMPro.TMP_FontAsset>(overrideFontPath);
            fonts[overrideFontPath] = val;
        }

        if(val == null)
        {
            throw new System.Exception("Font is null, style name = " + name + ", font path = " + overrideFontPath);
        }

        return val;
    }

    public string fontPath
    {
        get
        {
            // The prefix is added at read time, so SetFont stores only the part after it. Fonts
            // already cached stay under the path that was current when they were loaded.
            if(_fontPath == null)
            {
                return UIKit.GetNextStyle().fontPath;
            }
            else
            {
                return SS.Get("font") + _fontPath;
            }
        }
    }

    /// <summary>
    /// Same fallback as fontPath but without the prefix, which lets GetOverrideFont put its own
    /// prefix in front.
    /// </summary>
    public string rawFontPath
    {
        get
        {
            if(_fontPath == null)
            {
                return UIKit.GetNextStyle().rawFontPath;
            }
            else
            {
                return _fontPath;
            }
        }
    }

    public Style SetFont(string fontPath)
    {
        this._fontPath = fontPath;
        return this;
    }

    public Material fontMaterial
    {
        get
        {
            if(_fontMaterial == null)
            {
                return UIKit.GetNextStyle().fontMaterial;
            }
            else
            {   
                Material val;
                // The material path is built from this style's fontPath, which can come from a
                // lower style when this style sets a material but no font. Materials are cached
                // apart from fonts, keyed by this combined path.
                string fontMaterialPath = fontPath + _fontMaterial;
                if(!fontMaterials.TryGetValue(fontMaterialPath, out val))
                {
                    val = Resources.Load<Material>(fontMaterialPath);
                    fontMaterials[fontMaterialPath] = val;
                }

                if(val == null)
                {
                    throw new System.Exception("Font material is null, style name = " + name + ", font path = " + fontMaterialPath);
                }

                return val;
            }
        }
    }

    public Style SetFontMaterial(string fontMaterialPath)
    {
        this._fontMaterial = fontMaterialPath;
        return this;
    }

    public UnityEngine.Color fontColor
    {
        get
        {
            if(!_fontColor.HasValue)
            {
                return UIKit.GetNextStyle().fontColor;
            }
            else
            {
                return _fontColor.Value;
            }
        }
    }

    /// <summary>
    /// The uint form is packed as 0xRRGGBBAA and unpacked by ColorFromHex, e.g. 0xFF0000FF is
    /// opaque red.
    /// </summary>
    public Style SetFontColor(uint fontColor)
    {
        SetFontColor(ColorFromHex(fontColor));
        return this;
    }

    public Style SetFontColor(UnityEngine.Color fontColor)
    {
        this._fontColor = fontColor;
        return this;
    }

    /// <summary>
    /// Scales the stored size for the current screen through UIKit.ScaleFont, which takes the
    /// vertical scaling path. With scaling by screen height on a 1280x720 screen, 36 becomes 36 *
    /// 720 / 1080 = 24.
    /// </summary>
    public float scaledFontSize
    {
        get
        {
            if(!_fontSize.HasValue)
            {
                return UIKit.GetNextStyle().scaledFontSize;
            }
            else
            {
                return UIKit.ScaleFont(_fontSize.Value);
            }
        }
    }

    /// <summary>
    /// Returns the value given to SetFontSize as is, or the next style's unscaled size, with no
    /// screen scaling.
    /// </summary>
    public float unscaledFontSize
    {
        get
        {
            if(!_fontSize.HasValue)
            {
                return UIKit.GetNextStyle().unscaledFontSize;
            }
            else
            {
                return _fontSize.Value;
            }
        }
    }

    // This is an absolute, unscaled font size value.
    public Style SetFontSize(float fontSize)
    {
        this._fontSize = fontSize;
        return this;
    }

	/// <summary>
	/// Returned as stored; unlike scaledFontSize, nothing here scales this value for the screen.
	/// </summary>
	public int maxFontSize
	{
		get
        {   
            if(!_maxFontSize.HasValue)
            {
                return UIKit.GetNextStyle().maxFontSize;
            }
            else
            {
                return _maxFontSize.Value;
            }
		}
	}

	public Style SetMaxFontSize(int maxFontSize)
	{
        this._maxFontSize = maxFontSize;
		return this;
	}

	public int minFontSize
	{
		get
        {   
            if(!_minFontSize.HasValue)
            {
                return UIKit.GetNextStyle().minFontSize;
            }
            else
            {
                return _minFontSize.Value;
            }
		}
	}

	public Style SetMinFontSize(int minFontSize)
	{
        this._minFontSize = minFontSize;
		return this;
	}

    public int buttonBorder
    {
        get
        {
            if(!_buttonBorder.HasValue)
            {
                return UIKit.GetNextStyle().buttonBorder;
            }
            else
            {
                return _buttonBorder.Value;
            }
        }
    }

    public Style SetButtonBorder(int buttonBorder)
    {
        this._buttonBorder = buttonBorder;
        return this;
    }

    public float charSpacing
    {
        get
        {
            if(!_charSpacing.HasValue)
            {
                return UIKit.GetNextStyle().charSpacing;
            }
            else
            {
                return _charSpacing.Value;
            }
        }
    }

    public Style SetCharSpacing(float charSpacing)
    {
        this._charSpacing = charSpacing;
        return this;
    }

    public float wordSpacing
    {
        get
        {
            if(!_wordSpacing.HasValue)
            {
                return UIKit.GetNextStyle().wordSpacing;
            }
            else
            {
                return _wordSpacing.Value;
            }
        }
    }

    public Style SetWordSpacing(float wordSpacing)
    {
        this._wordSpacing = wordSpacing;
        return this;
    }

    /// <summary>
    /// ColorBlock is a struct, so this getter returns a copy. Changing its fields does not alter
    /// the stored block, so a new one has to go through SetButtonColorBlock.
    /// </summary>
    public ColorBlock buttonColorBlock
    {
        get
        {
            if(!_buttonColorBlock.HasValue)
            {
                return UIKit.GetNextStyle().buttonColorBlock;
            }
            else
            {
                return _buttonColorBlock.Value;
            }
        }
    }

    public ColorBlock fontColorBlock
    {
        get
        {
            if(!_fontColorBlock.HasValue)
            {
                return UIKit.GetNextStyle().fontColorBlock;
            }
            else
            {
                return _fontColorBlock.Value;
            }
        }
    }

    public ColorBlock iconColorBlock
    {
        get
        {
            if(!_iconColorBlock.HasValue)
            {
                return UIKit.GetNextStyle().iconColorBlock;
            }
            else
            {
                return _iconColorBlock.Value;
            }
        }
    }

    public bool fontBold {
        get
        {
            if(!_fontBold.HasValue)
            {
                return UIKit.GetNextStyle().fontBold;
            }
            else
            {
                return _fontBold.Value;
            }
        }
    }

    /// <summary>
    /// The parameter defaults to true, so SetFontBold() turns bold on. Passing false sets an
    /// explicit off value, which stops the fallback to lower styles.
    /// </summary>
    public Style SetFontBold(bool value = true)
    {
        this._fontBold = value;
        return this;
    }

    public bool fontWrap {
        get
        {
            if(!_fontWrap.HasValue)
            {
                return UIKit.GetNextStyle().fontWrap;
            }
            else
            {
                return _fontWrap.Value;
            }
        }
    }

    public Style SetFontWrap(bool value = true)
    {
        this._fontWrap = value;
        return this;
    }

    public bool fontSmallCaps {
        get
        {
            if(!_fontSmallCaps.HasValue)
            {
                return UIKit.GetNextStyle().fontSmallCaps;
            }
            else
            {
                return _fontSmallCaps.Value;
            }
        }
    }

    public Style SetFontSmallCaps(bool value = true)
    {
        this._fontSmallCaps = value;
        return this;
    }

    public bool fontAllCaps {
        get
        {
            if(!_fontAllCaps.HasValue)
            {
                return UIKit.GetNextStyle().fontAllCaps;
            }
            else
            {
                return _fontAllCaps.Value;
            }
        }
    }

    public Style SetFontAllCaps(bool value = true)
    {
        this._fontAllCaps = value;
        return this;
    }

    /// <summary>
    /// Convenience overloads: the three-color forms reuse the normal color as the disabled color,
    /// with no fade and a color multiplier of 1.
    /// </summary>
    public Style SetButtonColorBlock(uint normalColor, uint highlightedColor, uint pressedColor)
    {
        return SetButtonColorBlock(ColorFromHex(normalColor), ColorFromHex(highlightedColor), ColorFromHex(pressedColor));
    }

    public Style SetButtonColorBlock(Color normalColor, Color highlightedColor, Color pressedColor)
    {
        return SetButtonColorBlock(normalColor, highlightedColor, pressedColor, normalColor, 0f, 1f);
    }

    public Style SetButtonColorBlock(Color normalColor, Color highlightedColor, Color pressedColor, Color disabledColor, float fadeDuration = 0f, float colorMultiplier = 1f)
    {
        // new ColorBlock() gives a zeroed struct rather than Unity's default block, so every field
        // is assigned here.
        ColorBlock colorBlock = new ColorBlock();
        colorBlock.normalColor = normalColor;
        colorBlock.highlightedColor = highlightedColor;
        colorBlock.pressedColor = pressedColor;
        colorBlock.disabledColor = disabledColor;
        colorBlock.fadeDuration = fadeDuration;
        colorBlock.colorMultiplier = colorMultiplier;
        this._buttonColorBlock = colorBlock;
        return this;
    }

    public Style SetFontColorBlock(uint normalColor, uint highlightedColor, uint pressedColor)
    {
        return SetFontColorBlock(ColorFromHex(normalColor), ColorFromHex(highlightedColor), ColorFromHex(pressedColor));
    }

    public Style SetFontColorBlock(Color normalColor, Color highlightedColor, Color pressedColor)
    {
        return SetFontColorBlock(normalColor, highlightedColor, pressedColor, normalColor, 0f, 1f);
    }

    public Style SetFontColorBlock(Color normalColor, Color highlightedColor, Color pressedColor, Color disabledColor, float fadeDuration = 0f, float colorMultiplier = 1f)
    {
        // Built the same way as the button block but stored as the font block, read back through
        // fontColorBlock.
        ColorBlock colorBlock = new ColorBlock();
        colorBlock.normalColor = normalColor;
        colorBlock.highlightedColor = highlightedColor;
        colorBlock.pressedColor = pressedColor;
        colorBlock.disabledColor = disabledColor;
        colorBlock.fadeDuration = fadeDuration;
        colorBlock.colorMultiplier = colorMultiplier;
        this._fontColorBlock = colorBlock;
        return this;
    }

    public Style SetIconColorBlock(uint normalColor, uint highlightedColor, uint pressedColor)
    {
        return SetIconColorBlock(ColorFromHex(normalColor), ColorFromHex(highlightedColor), ColorFromHex(pressedColor));
    }

    public Style SetIconColorBlock(Color normalColor, Color highlightedColor, Color pressedColor)
    {
        return SetIconColorBlock(normalColor, highlightedColor, pressedColor, normalColor, 0f, 1f);
    }

    public Style SetIconColorBlock(Color normalColor, Color highlightedColor, Color pressedColor, Color disabledColor, float fadeDuration = 0f, float colorMultiplier = 1f)
    {
        ColorBlock colorBlock = new ColorBlock();
        colorBlock.normalColor = normalColor;
        colorBlock.highlightedColor = highlightedColor;
        colorBlock.pressedColor = pressedColor;
        colorBlock.disabledColor = disabledColor;
        colorBlock.fadeDuration = fadeDuration;
        colorBlock.colorMultiplier = colorMultiplier;
        this._iconColorBlock = colorBlock;
        return this;
    }

    public Color backgroundColor
    {
        get
        {
            if(!_backgroundColor.HasValue)
            {
                return UIKit.GetNextStyle().backgroundColor;
            }
            else
            {
                return _backgroundColor.Value;
            }
        }
    }

    public Style SetBackgroundColor(uint backgroundColor)
    {
        SetBackgroundColor(ColorFromHex(backgroundColor));
        return this;
    }

    public Style SetBackgroundColor(Color backgroundColor)
    {
        this._backgroundColor = backgroundColor;
        return this;
    }

    public Color foregroundColor
    {
        get
        {
            if(!_foregroundColor.HasValue)
            {
                return UIKit.GetNextStyle().foregroundColor;
            }
            else
            {
                return _foregroundColor.Value;
            }
        }
    }

    public Style SetForegroundColor(uint foregroundColor)
    {
        SetForegroundColor(ColorFromHex(foregroundColor));
        return this;
    }

    public Style SetForegroundColor(Color foregroundColor)
    {
        this._foregroundColor = foregroundColor;
        return this;
    }

    public Color toggleOnColor
    {
        get
        {
            if(!_toggleOnColor.HasValue)
            {
                return UIKit.GetNextStyle().toggleOnColor;
            }
            else
            {
                return _toggleOnColor.Value;
            }
        }
    }

    public Style SetToggleOnColor(uint toggleOnColor)
    {
        SetToggleOnColor(ColorFromHex(toggleOnColor));
        return this;
    }

    public Style SetToggleOnColor(Color toggleOnColor)
    {
        this._toggleOnColor = toggleOnColor;
        return this;
    }

    public Color counterToggleOnColor
    {
        get
        {
            if(!_counterToggleOnColor.HasValue)
            {
                return UIKit.GetNextStyle().counterToggleOnColor;
            }
            else
            {
                return _counterToggleOnColor.Value;
            }
        }
    }

    public Style SetCounterToggleOnColor(uint counterToggleOnColor)
    {
        SetCounterToggleOnColor(ColorFromHex(counterToggleOnColor));
        return this;
    }

    public Style SetCounterToggleOnColor(Color counterToggleOnColor)
    {
        this._counterToggleOnColor = counterToggleOnColor;
        return this;
    }

    /// <summary>
    /// A null field defers to the next style, the same as the nullable value fields.
    /// </summary>
    public string soundId
    {
        get
        {
            if(_soundId == null)
            {
                return UIKit.GetNextStyle().soundId;
            }
            else
            {
                return _soundId;
            }
        }
    }

    public Style SetSoundId(string value)
    {
        this._soundId = value;
        return this;
    }

    /// <summary>
    /// Looks the id up in the shared dictionary and on a miss asks the next style. That style
    /// repeats the lookup in the same dictionary before moving further down, so an id that is
    /// absent everywhere ends with GetNextStyle throwing once the stack is exhausted.
    /// </summary>
    public int GetIntValue(string id)
    {
        int val;
        if(!intValues.TryGetValue(id, out val))
        {   
            return UIKit.GetNextStyle().GetIntValue(id);
        }

        return val;
    }

    public float GetFloatValue(string id)
    {
        float val;
        if(!floatValues.TryGetValue(id, out val))
        {   
            return UIKit.GetNextStyle().GetFloatValue(id);
        }

        return val;
    }

    public UnityEngine.Color GetColorValue(string id)
    {
        UnityEngine.Color val;
        if(!colorValues.TryGetValue(id, out val))
        {
            return UIKit.GetNextStyle().GetColorValue(id);
        }

        return val;
    }

    // helper methods
    public static Color ColorFromHex(long hex)
    {
        // Reads the low 32 bits as 0xRRGGBBAA, with red in the top byte and alpha in the bottom;
        // bits above 32 are ignored. E.g. 0x336699FF gives Color32(51, 102, 153, 255), which
        // converts to Color as about (0.2, 0.4, 0.6, 1).
        byte r = (byte)((hex >> 24) & 0xFF);
        byte g = (byte)((hex >> 16) & 0xFF);
        byte b = (byte)((hex >> 8) & 0xFF);
        byte a = (byte)((hex) & 0xFF);
        return new Color32(r, g, b, a);
    }
}
