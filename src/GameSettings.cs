/*
 * Holds project-wide settings in one ScriptableObject asset and exposes them through static
 * properties. The asset is loaded lazily from Resources on first access to Instance, and the
 * static properties that read asset fields go through Instance, so any of them can trigger that
 * load. Properties from BattlesForAds onward read values under the "configs" node of Core.authData
 * instead and fall back to fixed defaults while it is null. Reload and the Instance setter replace
 * the cached asset.
 */
using UnityEngine;
using LitJson;

[CreateAssetMenu]
public class GameSettings : ScriptableObject
{
    /// <summary>
    /// Serialized into the asset but hidden in the Inspector, so its value is set only in code or
    /// in the asset file.
    /// </summary>
    [SerializeField, HideInInspector]
    public int _gameVersion = 1;
    public Shader _spriteShader;
    public Font _defaultFont;
    public string _phpUrl, _bundlesUrl;
    public AudioClip _buttonClickSound;
    public int _flagsCategoryIndex;
    public string _defaultFlag;
    public int _flagPrice = 1;
    public float _fastUpdateDilation = 120;
    public float _maxRoomWaitTime;
    public bool _enableBot;

    #region AI
    [Header("AI")]
    public int _ratingDifference = 5;
    #endregion

    #region Battles
    [Header("Battles")]
    public int _ratingChange = 25;
    public float _battlesRefreshFrequency = 5;
    public float _updateOnlineInfoFrequency = 300;
    public float _battleExpirationTime = 15;
    public FlyDamage _flyDamagePrefab;
    public float _timeBeforeDamage;
    public float _timeDamageInterval;
    public float _periodicDamage;
    #endregion

    #region Driver
    public float _speechExpirationTime = 5;
    public int _maxDriverPhrases = 5;
    public DriverSpeach _driverSpeachPrefab;
    #endregion

    #region Visuals
    [Header("Visuals")]
    public float _detailHightLightSpeed;
    public float _detailHightLightAlpha;
    #endregion

    #region Physics
    /// <summary>
    /// Layer numbers are stored as plain ints; Unity layers run from 0 to 31, and these values are
    /// read through the Layer properties below.
    /// </summary>
    [Header("Physics")]
    public int _layerBody = 11;
    public int _layerMaster = 12;
    public int _layerClient = 13;
    public int _layerExtraM = 14;
    public int _layerExtraC = 15;
    #endregion

    #region Localization
    public string _defaultLang = "en";
    #endregion

    #region Ads settings
    /// <summary>
    /// Platform-specific Unity Ads game IDs, exposed as AdsAndroidId and AdsIOSId, plus the flag
    /// exposed as AdsTestMode.
    /// </summary>
    [Header("Unity Ads")]
    public string _androidGameId;
    public string _iosGameId;
    public bool _enableTestMode;
    #endregion

    /// <summary>
    /// Cached asset; null until first loaded and again after Reload.
    /// </summary>
    private static GameSettings instance;

    public static GameSettings Instance
    {
        get
        {
            // Uses Unity's object truth test, so a destroyed asset also counts as missing and is
            // loaded again.
            if (instance)
            {
                return instance;
            }
            // Loads the asset named GameSettings from a Resources folder; if none exists the
            // result is null and the load repeats on the next access.
            return instance = Resources.Load<GameSettings>("GameSettings");
        }
        // Lets code put a different settings object in place; assigning null restores lazy
        // loading.
        set
        {
            instance = value;
        }
    }

    /// <summary>
    /// Each asset-backed accessor below reads a field of Instance, so the first one used loads the
    /// asset.
    /// </summary>
    public static int GameVersion
    {
        get
        {
            return Instance._gameVersion;
        }
    }

    public static Font DefaultFont
    {
        get
        {
            return Instance._defaultFont;
        }
    }

    public static string PHPUrl
    {
        get
        {
            return Instance._phpUrl;
        }
    }

    public static string BundlesUrl
    {
        get
        {
            return Instance._bundlesUrl;
        }
    }

    public static AudioClip ButtonClickSound
    {
        get
        {
            return Instance._buttonClickSound;
        }
    }

    public static int FlagPrice
    {
        get
        {
            return Instance._flagPrice;
        }
    }

    public static int FlagsCategoryIndex
    {
        get
        {
            return Instance._flagsCategoryIndex;
        }
    }

    public static string DefaultFlag
    {
        get
        {
            return Instance._defaultFlag;
        }
    }

    public static float FastUpdateDilation
    {
        get
        {
            return Instance._fastUpdateDilation;
        }
    }

    public static int RatingDifference
    {
        get
        {
            return Instance._ratingDifference;
        }
    }

    public static float MaxRoomWaitTime
    {
        get
        {
            return Instance._maxRoomWaitTime;
        }
    }

    public static bool EnableBot
    {
        get
        {
            return Instance._enableBot;
        }
    }

    public static float BattlesRefreshFrequency
    {
        get
        {
            return Instance._battlesRefreshFrequency;
        }
    }

    public static float UpdateOnlineInfoFrequency
    {
        get
        {
            return Instance._updateOnlineInfoFrequency;
        }
    }

    public static float BattleExpirationTime
    {
        get
        {
            return Instance._battleExpirationTime;
        }
    }

    public static FlyDamage FlyDamagePrefab
    {
        get
        {
            return Instance._flyDamagePrefab;
        }
    }

    public static float TimeBeforeDamage
    {
        get
        {
            return Instance._timeBeforeDamage;
        }
    }

    public static float TimeDamageInterval
    {
        get
        {
            return Instance._timeDamageInterval;
        }
    }

    public static float PeriodicDamage
    {
        get
        {
            return Instance._periodicDamage;
        }
    }

    public static DriverSpeach DriverSpeachPrefab
    {
        get
        {
            return Instance._driverSpeachPrefab;
        }
    }

    public static float DetailHightLightSpeed
    {
        get
        {
            return Instance._detailHightLightSpeed;
        }
    }

    public static float DetailHightLightAlpha
    {
        get
        {
            return Instance._detailHightLightAlpha;
        }
    }

    public static float SpeechExpirationTime
    {
        get
        {
            return Instance._speechExpirationTime;
        }
    }

    /// <summary>
    /// Stored as int but exposed as float.
    /// </summary>
    public static float MaxDriverPhrases
    {
        get
        {
            return Instance._maxDriverPhrases;
        }
    }

    public static int LayerBody
    {
        get
        {
            return Instance._layerBody;
        }
    }

    public static int LayerMaster
    {
        get
        {
            return Instance._layerMaster;
        }
    }

    public static int LayerClient
    {
        get
        {
            return Instance._layerClient;
        }
    }

    public static int LayerExtraM
    {
        get
        {
            return Instance._layerExtraM;
        }
    }

    public static int LayerExtraC
    {
        get
        {
            return Instance._layerExtraC;
        }
    }

    public static string DefaultLang
    {
        get
        {
            return Instance._defaultLang;
        }
    }

    public static string AdsAndroidId
    {
        get
        {
            return Instance._androidGameId;
        }
    }

    public static string AdsIOSId
    {
        get
        {
            return Instance._iosGameId;
        }
    }

    public static bool AdsTestMode
    {
        get
        {
            return Instance._enableTestMode;
        }
    }

    public static Shader SpriteShader
    {
        get
        {
            return Instance._spriteShader;
        }
    }

    /// <summary>
    /// A fixed value that ignores both the asset and the auth data.
    /// </summary>
    public static int MinLevel
    {
        get
        {
            return 6;
        }
    }

    /// <summary>
    /// Reads configs.battles_for_ads from the auth data; while there is no auth data, or if the
    /// lookup or conversion throws anything, it returns 3.
    /// </summary>
    public static int BattlesForAds
    {
        get
        {
            try
            {
                if (Core.authData != null)
                {
                    return Utils.ToInt(Core.authData["configs"]["battles_for_ads"]);
                }
            }
            catch { }

            return 3;
        }
    }

    /// <summary>
    /// Same pattern as BattlesForAds with key gold_for_ad, defaulting to 0.
    /// </summary>
    public static int GoldForAds
    {
        get
        {
            try
            {
                if (Core.authData != null)
                {
                    return Utils.ToInt(Core.authData["configs"]["gold_for_ad"]);
                }
            }
            catch { }

            return 0;
        }
    }

    /// <summary>
    /// Same pattern with key silver_for_ad, defaulting to 0.
    /// </summary>
    public static int SilverForAds
    {
        get
        {
            try
            {
                if (Core.authData != null)
                {
                    return Utils.ToInt(Core.authData["configs"]["silver_for_ad"]);
                }
            }
            catch { }

            return 0;
        }
    }

    /// <summary>
    /// Unlike the three ad properties, this and the getters below catch nothing, so an exception
    /// from the lookup or conversion reaches the caller; only null auth data returns 0.
    /// </summary>
    public static float GoldForSecond
    {
        get
        {
            if (Core.authData != null)
            {
                return Utils.ToFloat(Core.authData["configs"]["lab_second"]);
            }

            return 0;
        }
    }

    public static float DetailSellPrice
    {
        get
        {
            if (Core.authData != null)
            {
                return Utils.ToFloat(Core.authData["configs"]["sell_price"]);
            }

            return 0;
        }
    }

    /// <summary>
    /// car_price is an object holding the gold price under "g"; CarPriceSilver reads "s" from the
    /// same node.
    /// </summary>
    public static int CarPriceGold
    {
        get
        {
            if (Core.authData != null)
            {
                return Utils.ToInt(Core.authData["configs"]["car_price"]["g"]);
            }

            return 0;
        }
    }

    public static int CarPriceSilver
    {
        get
        {
            if (Core.authData != null)
            {
                return Utils.ToInt(Core.authData["configs"]["car_price"]["s"]);
            }

            return 0;
        }
    }

    /// <summary>
    /// Test matches and normal wins read separate keys, test_win_silver and win_silver.
    /// </summary>
    public static int SilverForTestMatch
    {
        get
        {
            if (Core.authData != null)
            {
                return Utils.ToInt(Core.authData["configs"]["test_win_silver"]);
            }

            return 0;
        }
    }

    public static int SilverForWin
    {
        get
        {
            if (Core.authData != null)
            {
                return Utils.ToInt(Core.authData["configs"]["win_silver"]);
            }

            return 0;
        }
    }

    public static int WinMMR
    {
        get
        {
            if (Core.authData != null)
            {
                return Utils.ToInt(Core.authData["configs"]["mmr_win"]);
            }

            return 0;
        }
    }

    /// <summary>
    /// Reads the key spelled mmr_loose, which the auth data must contain exactly.
    /// </summary>
    public static int LooseMMR
    {
        get
        {
            if (Core.authData != null)
            {
                return Utils.ToInt(Core.authData["configs"]["mmr_loose"]);
            }

            return 0;
        }
    }

    /// <summary>
    /// Both range values return 0 while there is no auth data.
    /// </summary>
    public static int BattleRatingRange
    {
        get
        {
            if (Core.authData != null)
            {
                return Utils.ToInt(Core.authData["configs"]["battle_rating_range"]);
            }

            return 0;
        }
    }

    public static int MinRatingToRange
    {
        get
        {
            if (Core.authData != null)
            {
                return Utils.ToInt(Core.authData["configs"]["min_rating_to_range"]);
            }

            return 0;
        }
    }

    /// <summary>
    /// Returns the products node from the auth data as it is; with no auth data each call returns a
    /// new, empty JsonData.
    /// </summary>
    public static JsonData Products
    {
        get
        {
            if (Core.authData != null)
            {
                return Core.authData["configs"]["products"];
            }

            return new JsonData();
        }
    }

    /// <summary>
    /// Instance method that clears the static cache for all callers, so the next Instance access
    /// loads the asset from Resources again.
    /// </summary>
    public void Reload()
    {
        instance = null;
    }
} 
