/// <summary>
/// Declares the enumerations that name commands, sources, statuses and settings across the program,
/// each member with an explicit integer value. Most include an Unknown member, and only in
/// EUPnPType is it zero. Elsewhere, a field left at its default value reads as the enum's zero
/// member, such as Play, not as Unknown. Several enums repeat the same command names at different
/// numbers, so an integer cast between them changes the meaning.
/// </summary>
public enum ECommandType
{
    Play = 0,
    Pause = 1,
    Stop = 2,
    SetVolume = 3,
    GetVolume = 4,
    SetMute = 5,
    GetMute = 6,
    NextTrack = 7,
    PreviousTrack = 8,
    SetAVTransportURI = 9,
    SetLoudness = 10,
    GetLoudness = 11,
    SetTreble = 12,
    GetTreble = 13,
    GetBass = 14,
    SetBass = 15,
    LastChange = 16,
    Seek = 17,
    SetZone = 18,
    NowPlaying = 19,
    Sources = 20,
    Presets = 21,
    Info = 22,
    Name = 23,
    SetPlayModeNormal = 24,
    SetPlayModeRepeatAll = 25,
    SetPlayModeRepeatOne = 26,
    SetPlayModeShuffleNoRepeat = 27,
    SetPlayModeShuffle = 28,
    SetPlayModeShuffleRepeatOne = 29,
    /// <summary>
    /// Each KeyDown member is its KeyUp counterpart plus 21, in the same order: ThumbsUpKeyUp is 30
    /// and ThumbsUpKeyDown is 51, and RemoveFavoriteKeyUp is 50 and RemoveFavoriteKeyDown is 71.
    /// </summary>
    ThumbsUpKeyUp = 30,
    ThumbsDownKeyUp = 31,
    BookmarkKeyUp = 32,
    PowerKeyUp = 33,
    VolumeUpKeyUp = 34,
    VolumeDownKeyUp = 35,
    Preset1KeyUp = 36,
    Preset2KeyUp = 37,
    Preset3KeyUp = 38,
    Preset4KeyUp = 39,
    Preset5KeyUp = 40,
    Preset6KeyUp = 41,
    AuxInputKeyUp = 42,
    ShuffleOffKeyUp = 43,
    ShuffleOnKeyUp = 44,
    RepeatOffKeyUp = 45,
    RepeatOneKeyUp = 46,
    RepeatAllKeyUp = 47,
    PlayPauseKeyUp = 48,
    AddFavoriteKeyUp = 49,
    RemoveFavoriteKeyUp = 50,
    ThumbsUpKeyDown = 51,
    ThumbsDownKeyDown = 52,
    BookmarkKeyDown = 53,
    PowerKeyDown = 54,
    VolumeUpKeyDown = 55,
    VolumeDownKeyDown = 56,
    Preset1KeyDown = 57,
    Preset2KeyDown = 58,
    Preset3KeyDown = 59,
    Preset4KeyDown = 60,
    Preset5KeyDown = 61,
    Preset6KeyDown = 62,
    AuxInputKeyDown = 63,
    ShuffleOffKeyDown = 64,
    ShuffleOnKeyDown = 65,
    RepeatOffKeyDown = 66,
    RepeatOneKeyDown = 67,
    RepeatAllKeyDown = 68,
    PlayPauseKeyDown = 69,
    AddFavoriteKeyDown = 70,
    RemoveFavoriteKeyDown = 71,
    FooChanged = 72,
    Browse = 73,
    GetPositionInfo = 74,
    GetTransportInfo = 75,
    GetTransportSettings = 76,
    SetPlayerMode = 77,
    GetRadio = 78,
    /// <summary>
    /// Unknown follows GetRadio as the highest value, 79.
    /// </summary>
    Unknown = 79,
}

/// <summary>
/// None (38) is the last member, and there is no Unknown. Play through PlayUrl appear in the same
/// order as in EUPnPType but five lower; for example, PlayUrl is 34 here and 39 there.
/// </summary>
public enum EEVECommand
{
    Play = 0,
    Pause = 1,
    Stop = 2,
    NextTrack = 3,
    PreviousTrack = 4,
    Volume = 5,
    Mute = 6,
    ThumbsUp = 7,
    ThumbsDown = 8,
    Bookmark = 9,
    Power = 10,
    VolumeUp = 11,
    VolumeDown = 12,
    Preset1 = 13,
    Preset2 = 14,
    Preset3 = 15,
    Preset4 = 16,
    Preset5 = 17,
    Preset6 = 18,
    AuxInput = 19,
    ShuffleOff = 20,
    ShuffleOn = 21,
    RepeatOff = 22,
    RepeatOne = 23,
    RepeatAll = 24,
    PlayPause = 25,
    AddFavorite = 26,
    RemoveFavorite = 27,
    PlayModeNormal = 28,
    PlayModeRepeatAll = 29,
    PlayModeRepeatOne = 30,
    PlayModeShuffleNoRepeat = 31,
    PlayModeShuffle = 32,
    PlayModeShuffleRepeatOne = 33,
    PlayUrl = 34,
    PlayerInfo = 35,
    PlayerMode = 36,
    Browse = 37,
    None = 38,
}

public enum EEVEComponentType
{
    Switch = 0,
    Pulse = 1,
    Slider = 2,
    Info = 3,
    Unknown = 4,
}

public enum ELogicDataTunnelCommandType
{
    Request = 0,
    Response = 1,
    Unknown = 2,
}

public enum ELogicDataTunnelPluginType
{
    GoTo = 0,
    UPnP = 1,
    Form = 2,
    Alexa = 3,
    Onvif = 4,
    Message = 5,
    Bot = 6,
    PowerMeter = 7,
    RGBLight = 8,
    ForceTimer = 9,
    Timer = 10,
    CheckIn = 11,
    HUE = 12,
    Unknown = 13,
}

public enum ENotificationDataType
{
    androidSenderID = 0,
    androidAuthToken = 1,
    WNSpackageName = 2,
    WNSpackageSecurityIdentifier = 3,
    WNSclientSecret = 4,
    APNSCertificatePath = 5,
    Unknown = 6,
}

/// <summary>
/// The values are distinct bits, so platforms combine with |, and All is 1|4|8 = 13. Unknown (16)
/// lies outside All, so value &amp; All is 0 for it. Without a Flags attribute, a combination that
/// is not a named member, such as GCM|APNS (5), prints as the number 5.
/// </summary>
public enum ENotificationPlatformType
{
    GCM = 1,
    APNS = 4,
    WNS = 8,
    Unknown = 16,
    All = GCM | APNS | WNS,
}

public enum ENotificationServerType
{
    EVE = 0,
    Giove = 1,
    iotGaltenex = 2,
    Ecool_i = 3,
    Unknown = 4,
}

public enum EUPnPDeviceType
{
    Server = 0,
    Player = 1,
    Unknown = 2,
}

/// <summary>
/// There is no Unknown member, so a default value reads as Audio.
/// </summary>
public enum EUPnPItemFolderType
{
    Audio = 0,
    Video = 1,
    Image = 2,
    Other = 3,
}

public enum EUPnPItemType
{
    Folder = 0,
    Item = 1,
    Unknown = 2,
}

/// <summary>
/// Unknown is 0 here, so a default value means Unknown. Play through PlayUrl sit at 5 to 39, five
/// above the same names in EEVECommand.
/// </summary>
public enum EUPnPType
{
    Unknown = 0,
    Base = 1,
    MethodBase = 2,
    Browse = 3,
    Device = 4,
    Play = 5,
    Pause = 6,
    Stop = 7,
    NextTrack = 8,
    PreviousTrack = 9,
    Volume = 10,
    Mute = 11,
    ThumbsUp = 12,
    ThumbsDown = 13,
    Bookmark = 14,
    Power = 15,
    VolumeUp = 16,
    VolumeDown = 17,
    Preset1 = 18,
    Preset2 = 19,
    Preset3 = 20,
    Preset4 = 21,
    Preset5 = 22,
    Preset6 = 23,
    AuxInput = 24,
    ShuffleOff = 25,
    ShuffleOn = 26,
    RepeatOff = 27,
    RepeatOne = 28,
    RepeatAll = 29,
    PlayPause = 30,
    AddFavorite = 31,
    RemoveFavorite = 32,
    PlayModeNormal = 33,
    PlayModeRepeatAll = 34,
    PlayModeRepeatOne = 35,
    PlayModeShuffleNoRepeat = 36,
    PlayModeShuffle = 37,
    PlayModeShuffleRepeatOne = 38,
    PlayUrl = 39,
}

public enum EmsEISCPCommand
{
    On = 0,
    Off = 1,
    NavUp = 2,
    NavDown = 3,
    NavLeft = 4,
    NavRight = 5,
    NavEnter = 6,
    NavExit = 7,
    NavHome = 8,
    NavQuick_AV_Setup = 9,
    VolumeVal = 10,
    VolumeUp = 11,
    VolumeDown = 12,
    VolumeUp1 = 13,
    VolumeDown1 = 14,
    Mute = 15,
    Sources = 16,
    TunerFrequency = 17,
    TunerBand = 18,
    TunerDirect = 19,
    /// <summary>
    /// The TunerDirect digits run consecutively, so digit d is TunerDirect0 + d; for example, 7
    /// gives 27, TunerDirect7.
    /// </summary>
    TunerDirect0 = 20,
    TunerDirect1 = 21,
    TunerDirect2 = 22,
    TunerDirect3 = 23,
    TunerDirect4 = 24,
    TunerDirect5 = 25,
    TunerDirect6 = 26,
    TunerDirect7 = 27,
    TunerDirect8 = 28,
    TunerDirect9 = 29,
    USBPlayPause = 30,
    USBRepeatShuffle = 31,
    USBPrev = 32,
    USBNext = 33,
    ListeningModeStereo = 34,
    ListeningModeDirect = 35,
    ListeningModeFilm = 36,
    ListeningModeAction = 37,
    ListeningModeMusical = 38,
    ListeningModeOrchestra = 39,
    ListeningModeUnplugged = 40,
    ListeningModeStudioMix = 41,
    ListeningModeTvLogic = 42,
    ListeningModeAllChannelStereo = 43,
    ListeningModeFSSurround = 44,
    ListeningModeEnhanced7Enhanced = 45,
    ListeningModeMono = 46,
    ListeningModePureDirect = 47,
    ListeningModeFullMono = 48,
    ListeningModeMultiZoneMusic = 49,
    ListeningModeStraightDecode = 50,
    ListeningModeDolbyAtmosFilm = 51,
    ListeningModeDolbyAtmosMusic = 52,
    ListeningModeDTSCinema = 53,
    ListeningModeDTSMusic = 54,
    ListeningModeDolbyAtmosGame = 55,
    ListeningModeAutoSurround = 56,
    SavePreset = 57,
    PresetValue = 58,
    Unknown = 59,
}

/// <summary>
/// There is no Unknown member, and the zero value is Cbl_Sat.
/// </summary>
public enum EmsEISCPSource
{
    Cbl_Sat = 0,
    Game = 1,
    AUX = 2,
    BD_DVD = 3,
    Strm_Box = 4,
    Tv = 5,
    Phono = 6,
    CD = 7,
    FM = 8,
    AM = 9,
    Tuner = 10,
    Usb_Front = 11,
    Net = 12,
    Usb_Toggle = 13,
    Bt_Audio = 14,
    Hdmi_5 = 15,
    Hdmi_6 = 16,
    Hdmi_7 = 17,
}

public enum EmsCalleRioAttemptType
{
    Bad = 0,
    Ok = 1,
    Unknown = 2,
}

public enum EmsCalleRioFormType
{
    Enroll = 0,
    Delete = 1,
    Unknown = 2,
}

public enum EmsCallerioFingerType
{
    /// <summary>
    /// Left fingers take 0 to 4 and right fingers take 5 to 9, so Right i is 5 + i; for example,
    /// Right3 is 8.
    /// </summary>
    Left0 = 0,
    Left1 = 1,
    Left2 = 2,
    Left3 = 3,
    Left4 = 4,
    Right0 = 5,
    Right1 = 6,
    Right2 = 7,
    Right3 = 8,
    Right4 = 9,
    Unknown = 10,
}

public enum EmsFingerPrintFormType
{
    Enroll = 0,
    Delete = 1,
    Unknown = 2,
}

/// <summary>
/// Only two members and no Unknown; zero is Admin, so an unset value reads as Admin.
/// </summary>
public enum EmsFingerType
{
    Admin = 0,
    User = 1,
}

public enum EmsKey
{
    /// <summary>
    /// Numbering starts at zero, so KeyN has the value N - 1: Key16 is 15, and Unknown follows at
    /// 16.
    /// </summary>
    Key1 = 0,
    Key2 = 1,
    Key3 = 2,
    Key4 = 3,
    Key5 = 4,
    Key6 = 5,
    Key7 = 6,
    Key8 = 7,
    Key9 = 8,
    Key10 = 9,
    Key11 = 10,
    Key12 = 11,
    Key13 = 12,
    Key14 = 13,
    Key15 = 14,
    Key16 = 15,
    Unknown = 16,
}

public enum EmsKeyAction
{
    Up = 0,
    Down = 1,
    Unknown = 2,
}

public enum EmsPTZDirection
{
    Up = 0,
    Down = 1,
    Left = 2,
    Right = 3,
}

/// <summary>
/// Play through Mute (0 to 6) match EEVECommand's numbers, but from PlayModeNormal on they diverge:
/// PlayModeNormal is 7 here and 28 in EEVECommand.
/// </summary>
public enum EmsUPnPCommand
{
    Play = 0,
    Pause = 1,
    Stop = 2,
    NextTrack = 3,
    PreviousTrack = 4,
    Volume = 5,
    Mute = 6,
    PlayModeNormal = 7,
    PlayModeRepeatAll = 8,
    PlayModeRepeatOne = 9,
    PlayModeShuffleNoRepeat = 10,
    PlayModeShuffle = 11,
    PlayModeShuffleRepeatOne = 12,
    PlayUrl = 13,
    Browse = 14,
    DevicesList = 15,
    Ack = 16,
    UPnPGraph = 17,
    PlayerInfo = 18,
    PlayerMode = 19,
    SearchRadio = 20,
    Services = 21,
    Unknown = 22,
}

public enum ExsFingerMethod
{
    FingerEnroll = 0,
    FingerDelete = 1,
    FingerDeleteAll = 2,
    FingerResponse = 3,
    FingerEvent = 4,
    Unknown = 5,
}

public enum ExsFingerResponseStatus
{
    /// <summary>
    /// FP_OK is zero, so a status left at its default value reads as success.
    /// </summary>
    FP_OK = 0,
    FP_FAIL = 1,
    FP_BUSY = 2,
    FP_TIMEOUT = 3,
    FP_ERR_FINGER_INDEX = 4,
    FP_ERR_FINGER_TYPE = 5,
    FP_MALFORMED_COMMAND = 6,
    FP_DATABASE_EMPTY = 7,
    Unknown = 8,
}

public enum msEAppointmentType
{
    SingleInstance = 0,
    Occurrence = 1,
    Exception = 2,
    SeriesMaster = 3,
    Unknown = 4,
}

public enum msEDayOfWeek
{
    /// <summary>
    /// Sunday through Saturday take 0 to 6, the same numbers as System.DayOfWeek, with Unknown
    /// added at 7.
    /// </summary>
    Sunday = 0,
    Monday = 1,
    Tuesday = 2,
    Wednesday = 3,
    Thursday = 4,
    Friday = 5,
    Saturday = 6,
    Unknown = 7,
}

public enum msEImportance
{
    Low = 0,
    Normal = 1,
    High = 2,
    Unknown = 3,
}

/// <summary>
/// Last is 4, directly after Fourth.
/// </summary>
public enum msEIndexOfWeek
{
    First = 0,
    Second = 1,
    Third = 2,
    Fourth = 3,
    Last = 4,
    Unknown = 5,
}

public enum msERecurrenceType
{
    Daily = 0,
    Weekly = 1,
    AbsoluteMonthly = 2,
    RelativeMonthly = 3,
    AbsoluteYearly = 4,
    RelativeYearly = 5,
    Unknown = 6,
}

/// <summary>
/// Unknown is -1, so the default value is EndDate, and zero-initialisation never yields Unknown.
/// </summary>
public enum msERepeatRecurrenceType
{
    EndDate = 0,
    NoEnd = 1,
    Numbered = 2,
    Unknown = -1,
}

/// <summary>
/// Unknown is -1 and None is 0, so a default value reads as None.
/// </summary>
public enum msEResponseStatus
{
    None = 0,
    Organizer = 1,
    TentativelyAccepted = 2,
    Accepted = 3,
    Declined = 4,
    NotResponded = 5,
    Unknown = -1,
}

public enum msESensitivity
{
    Normal = 0,
    Personal = 1,
    Private = 2,
    Confidential = 3,
    Unknown = 4,
}

public enum msEServiceType
{
    DropBox = 0,
    Drive = 1,
    OneDrive = 2,
    SoundCloud = 3,
    Radio = 4,
    Unknown = 5,
}

public enum msEShowAs
{
    Free = 0,
    Tentative = 1,
    Busy = 2,
    Oof = 3,
    WorkingElsewhere = 4,
    Unknown = 5,
}
