/*
 * Holds the per-user settings saved with both XmlSerializer and protobuf-net, plus the small
 * record types they contain. The track-activation container stores a comma-separated list of
 * Base64 blocks. Decoding runs each block through an RsaVerifier built from fixed exponent and
 * modulus fields, keeps the bytes after a zero byte, joins the UTF-8 text and parses it as an
 * XmlTrackActivator, then caches the result. A new server string is adopted only when it decodes,
 * and then the user config store saves. XmlUserConfig falls back to the current edition's
 * container when no server activation has been stored.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Core;
using Ads;
using App.Gameplay;
using App2;
using ProtoBuf;
using UnityEngine;
using Startup;
using Logger = Core.Logger;

namespace Magic.Game.Common.User
{
    [ProtoContract]
    public class XmlTrackActivatorContainer
    {
        /// <summary>
        /// Encoded is the only persisted state of the container; the decoded object in mXml is a
        /// cache rebuilt on demand.
        /// </summary>
        [ProtoMember(1)] [XmlAttribute] public string Encoded;
        private readonly HexNumber mExp = new HexNumber("65537", 10);

        /// <summary>
        /// Both numbers are parsed in base 10 and handed unchanged to the verifier created in
        /// Decode.
        /// </summary>
        private readonly HexNumber mMod =
            new HexNumber("111451145325065176002167808619958113478270398562863291395920450393914062574861989214661207993183798943401465389840296442395537813159957979188572133245650050730762175485197631830982696584111579142997164026637509674865526477750495976447411698423184561415746996458839837414178223829626770687448218290967783866283", 10);

        private XmlTrackActivator mXml;

        /// <summary>
        /// True only after a decode has succeeded and been cached; a stored Encoded string alone
        /// does not make it true.
        /// </summary>
        public bool HasXml
        {
            get
            {
                return mXml != null;
            }
        }

        /// <summary>
        /// Decodes from Encoded on the first call; a failed decode leaves mXml null, so the next
        /// call tries again.
        /// </summary>
        public XmlTrackActivator GetDecoded()
        {
            return mXml ?? (mXml = Decode());
        }

        public bool UpdateXml(string encodedNew)
        {
            // An identical string returns false without decoding or saving.
            if (Encoded != encodedNew)
            {
                Logger.Log(LogCat.TRACK_ACTIVATION, "received new trackActivation from server, decoding");
                // On failure mXml becomes null while Encoded keeps the previous string, so a later
                // GetDecoded re-decodes the old value.
                mXml = Decode(encodedNew);
                if (mXml != null)
                {
                    Encoded = encodedNew;
                    // The config is saved only after Encoded holds a string that decoded.
                    SceneState.TickGuarded<UserConfigStore>().SaveConfig();
                    return true;
                }
            }
            return false;
        }

        private XmlTrackActivator Decode(string encoded = null)
        {
            // With the local debug flag set and a bundled activetracks.xml present, that resource
            // is returned and the encoded string is ignored.
            if (Logger.IsEnabled(DebugFlags.LocalTrackActivation))
            {
                var resActivationXml = Resources.Load("activetracks.xml") as TextAsset;
                if (resActivationXml != null)
                {
                    return XmlTools.LoadXml<XmlTrackActivator>(resActivationXml.text, true);
                }
            }

            // GetDecoded passes no argument, so it falls back to the stored Encoded string.
            if (string.IsNullOrEmpty(encoded))
            {
                encoded = Encoded;
            }

            var ek = new RsaVerifier(mExp, mMod, false);

            var retVal = string.Empty;
            // Each comma-separated piece is one Base64 block decoded on its own; their texts are
            // joined in order before parsing, and any failing block makes the whole decode return
            // null.
            var encodedList = encoded.Split(new[] {','});
            foreach (var encodedXml in encodedList)
            {
                byte[] decodedXml = null;
                try
                {
                    decodedXml = System.Convert.FromBase64String(encodedXml);
                }
                catch (System.Exception)
                {
                    Logger.LogError("decode error 1");
                    return null;
                }

                // Each block must be exactly the verifier's input block size.
                if (decodedXml == null || decodedXml.Length != ek.GetInputBlockSize())
                {
                    Logger.LogError("decode error 2");
                    return null;
                }

                // One byte larger than the output block; the loop below stops before that last
                // slot, so it is never read.
                var decrypted = new byte[ek.GetOutputBlockSize() + 1];
                ek.ProcessBlock(decodedXml, 0, decrypted, 0);

                byte[] unpacked = null;

                var writePos = 0;
                // Bytes that follow a zero byte are copied into unpacked, which is sized to what
                // remains before the spare slot. Example: decrypted [1,0,65,66,spare] has length
                // 5; at i=2 the previous byte is 0, so unpacked gets length 5-1-2=2 and receives
                // 65 and 66, which gives "AB".
                for (var i = 0; i < decrypted.Length - 1; i++)
                {
                    if (i > 0 && decrypted[i - 1] == 0)
                    {
                        unpacked = new byte[decrypted.Length - 1 - i];
                    }

                    if (unpacked != null)
                    {
                        if (writePos >= unpacked.Length || i >= decrypted.Length)
                        {
                            Logger.LogError("decode error 3");
                            return null;
                        }

                        unpacked[writePos++] = decrypted[i];
                    }
                }

                var decoded = Encoding.UTF8.GetString(unpacked);
                retVal += decoded;
            }

            // The joined text of all blocks is parsed as one XML document.
            return (XmlTrackActivator) XmlTools.LoadXmlFromString(retVal, null, true, null);
        }
    }

    [ProtoContract]
    [XmlType("SgPair")]
    public class SoundGroupPair
    {
        [ProtoMember(1)] [XmlAttribute] public string Id;
        [ProtoMember(2)] [XmlAttribute] public float Value;
    }

    [XmlType("UiHints")]
    [ProtoContract]
    public class UiHintPair
    {
        [ProtoMember(1)] [XmlAttribute] public int Level;
        [ProtoMember(3)] [XmlAttribute] public string State;
        /// <summary>
        /// Has no XmlAttribute, so it is written as child elements; its protobuf tag 2 sits between
        /// Level and State.
        /// </summary>
        [ProtoMember(2)] public List<string> SeenHints = new List<string>();
    }

    [XmlType("TrackingEntry")]
    [ProtoContract]
    public class TrackingEntry
    {
        [ProtoMember(1)] [XmlAttribute] public string Id;
        [ProtoMember(2)] [XmlAttribute] public int Value;
    }

    [XmlType("ScheduledNotification")]
    [ProtoContract]
    public class ScheduledNotification
    {
        /// <summary>
        /// The parameterless constructor lets the serializers create an instance before filling its
        /// fields.
        /// </summary>
        public ScheduledNotification()
        {
        }

        public ScheduledNotification(string id, int requestCode, string ticker, string title, string msg)
        {
            Id = id;
            RequestCode = requestCode;
            SetTranslations(ticker, title, msg);
        }

        [ProtoMember(1)] [XmlAttribute] public string Id;
        [ProtoMember(2)] [XmlAttribute] public int RequestCode;

        /// <summary>
        /// Base64 of the UTF-8 text ticker;title;message. Example: "A", "B" and "C" give "A;B;C",
        /// which is stored as "QTtCO0M=".
        /// </summary>
        [ProtoMember(3)] [XmlAttribute] public string Translations;

        /// <summary>
        /// Marks that the three cached strings match Translations; deserialized instances start
        /// false and parse on their first GetTranslations call.
        /// </summary>
        private bool mInitialized;
        private string mMessage;
        private string mTicker;
        private string mTitle;

        public List<string> GetTranslations()
        {
            if (mInitialized)
            {
                return new List<string> {mTicker, mTitle, mMessage};
            }

            var data = System.Convert.FromBase64String(Translations);
            var decoded = Encoding.UTF8.GetString(data);
            // A semicolon inside any part shifts the split; the fields take only the first three
            // pieces, but the returned list is the whole split.
            var split = decoded.Split(new[] {';'});

            mTicker = split[0];
            mTitle = split[1];
            mMessage = split[2];
            mInitialized = true;

            return split.ToList();
        }

        public void SetTranslations(string ticker, string title, string msg)
        {
            mTicker = ticker;
            mTitle = title;
            mMessage = msg;
            mInitialized = true;

            var combined = mTicker + ";" + mTitle + ";" + mMessage;
            Translations = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(combined));
        }
    }

    /// <summary>
    /// The protobuf tag numbers are not in declaration order; each field is identified by its tag,
    /// so changing a number breaks reading saved data.
    /// </summary>
    [XmlType("UserConfig")]
    [ProtoContract]
    public class XmlUserConfig : XmlSection
    {
        [ProtoMember(1)] [XmlAttribute] public bool Fullscreen;

        [ProtoMember(2)] [XmlAttribute] public GameMode GameMode = GameMode.DEFAULT;
        [ProtoMember(3)] [XmlAttribute] public string Language;
        [ProtoMember(4)] public List<string> ProfileStats = new List<string>();

        [ProtoMember(5)] [XmlAttribute] public int RaceType;

        [ProtoMember(6)] [XmlAttribute] public int ResX;

        [ProtoMember(7)] [XmlAttribute] public int ResY;

        [ProtoMember(8)] public XmlTrackActivatorContainer ServerTrackActivation;

        [ProtoMember(14)] [XmlAttribute] public bool ShopServerRegistered;

        [ProtoMember(9)] [XmlAttribute] public bool ShowSocialLogin;

        [ProtoMember(10)] [XmlAttribute] public int TournamentId;

        [ProtoMember(11)] [XmlAttribute] public string TrackName;

        [ProtoMember(13)] [XmlAttribute] public int Weather;

        /// <summary>
        /// Has no ProtoMember, so protobuf-net skips the notification list; XmlSerializer reaches
        /// it through the read-only ScheduledNotifications property.
        /// </summary>
        private readonly List<ScheduledNotification> mScheduledNotifications = new List<ScheduledNotification>();
        
        [ProtoMember(16)] [XmlAttribute] public bool PushMessageTokenValid;
        
        [ProtoMember(15)] [XmlAttribute] public bool PushMessagesEnabled = true;
        
        [ProtoMember(17)] [XmlAttribute] public string PushMessageToken = string.Empty;
        
        /// <summary>
        /// Has no ProtoMember, so sound volumes are written only by the XML path.
        /// </summary>
        public List<SoundGroupPair> SoundVolumes = new List<SoundGroupPair>();
        
        [ProtoMember(18)] public List<TrackingEntry> Tracking = new List<TrackingEntry>();
        
        [ProtoMember(12)] public List<UiHintPair> UiHints = new List<UiHintPair>();
        
        public List<ScheduledNotification> ScheduledNotifications
        {
            get
            {
                return mScheduledNotifications;
            }
        }

        public XmlTrackActivatorContainer TrackActivation
        {
            get
            {
                // Assigns the edition's container object itself, so later UpdateXml calls change
                // the edition's container too, and from then on it is saved with this config.
                return ServerTrackActivation
                       ?? (ServerTrackActivation = SceneState.TickGuarded<AppSettings>().edition.TrackActivation);
            }
        }
    }
}
