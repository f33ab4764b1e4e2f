/*
 * Static helpers for a Unity app, plus two small types. Utility creates, reparents, destroys and
 * searches GameObjects and their Transform trees, recolors or gathers materials, clamps and wraps
 * integers, and formats text. Each text formatter clears a caller-supplied StringBuilder before
 * writing. toFullWidth instead rewrites whatever that builder already holds, so it can follow
 * formatPaddingZero. Version parses and prints dotted three-part version strings and orders them
 * by a packed integer. Win32 wraps native Windows calls to list drives, set touch-feedback visuals
 * on the active window, and read a device serial.
 */
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace CardMaker.Common {
    public static class Utility {
        // 半角 '0' ~ '9' に対応する全角文字の配列
        private const string FullWidthNumberes = "０１２３４５６７８９";

        // GameObject 破棄
        public static void destroyGameObject( ref GameObject gameObject ) {
            // The ref parameter lets the helper null out the caller's variable. Later null checks
            // then see the object as gone, even though Object.Destroy only takes effect at the end
            // of the frame.
            if ( null != gameObject ) {
                Object.Destroy( gameObject );
                gameObject = null;
            }
        }
        /// <summary>
        /// Destroys the component's whole GameObject, not just the component, and nulls the
        /// caller's reference.
        /// </summary>
        public static void destroyGameObject<T>( ref T component ) where T : Component {
            if ( null != component ) {
                Object.Destroy( component.gameObject );
                component = null;
            }
        }

        // GameObject 破棄（遅延設定付き）
        public static void destroyGameObject( ref GameObject gameObject, float delay ) {
            if ( null != gameObject ) {
                // With a delay, destruction is scheduled that many seconds later, but the caller's
                // reference is cleared at once.
                Object.Destroy( gameObject, delay );
                gameObject = null;
            }
        }
        public static void destroyGameObject<T>( ref T component, float delay ) where T : Component {
            if ( null != component ) {
                Object.Destroy( component.gameObject, delay );
                component = null;
            }
        }

        // 子の破棄
        public static void destroyAllChildren( Transform root ) {
            // Each child is detached before Destroy because Destroy is deferred to the end of the
            // frame. Without SetParent(null), childCount would never drop and this loop would not
            // end.
            while ( 0 < root.childCount ) {
                var child = root.GetChild( 0 );
                child.SetParent( null );
                Object.Destroy( child.gameObject );
            }
        }

        // 生成
        public static GameObject Instantiate( GameObject prefab, Transform parent = null, string name = null ) {
            var instance = Object.Instantiate<GameObject>( prefab );
            // Naming the instance explicitly, by default after the prefab, replaces the "(Clone)"
            // suffix Unity adds.
            instance.name = ( null == name ) ? prefab.name : name;

            if ( null != parent ) {
                Transform trans = instance.transform;

                // Passing false keeps the prefab's local position, rotation and scale relative to
                // the new parent. SetAsLastSibling places it after existing siblings, which draws
                // it on top in UI layouts. With no parent the instance stays at the scene root.
                trans.SetParent( parent, false );
                trans.SetAsLastSibling();
            }

            return instance;
        }
        /// <summary>
        /// Returns null when the new object has no component of type T; the object is still
        /// created.
        /// </summary>
        public static T Instantiate<T>( GameObject prefab, Transform parent, string name = null ) where T : Component {
            GameObject instance = Instantiate( prefab, parent, name );
            return instance.GetComponent<T>();
        }

        // UI 用の生成
        public static GameObject Instantiate2D( GameObject prefab, RectTransform parent, string name = null ) {
            var instance = Object.Instantiate<GameObject>( prefab );
            instance.name = ( null == name ) ? prefab.name : name;

            if ( null != parent ) {
                // Uses the RectTransform when the prefab has one and otherwise the plain
                // Transform, with the same local-keeping parent call and last-sibling placement.
                var rectTransform = instance.GetComponent<RectTransform>();
                if ( null == rectTransform ) {
                    Transform trans = instance.transform;
                    trans.SetParent( parent, false );
                    trans.SetAsLastSibling();
                } else {
                    rectTransform.SetParent( parent, false );
                    rectTransform.SetAsLastSibling();
                }
            }
            return instance;
        }
        public static T Instantiate2D<T>( GameObject prefab, RectTransform parent, string name = null ) where T : Component {
            var instance = Instantiate2D( prefab, parent, name );
            return instance.GetComponent<T>();
        }

        // 親の変更
        public static void setParent( GameObject gameObject, Transform parent ) {
            Transform trans = gameObject.transform;
            trans.SetParent( parent, false );
            trans.SetAsLastSibling();
        }
        public static void setParent2D( GameObject gameObject, RectTransform parent ) {
            // Requires a RectTransform on the object; without one GetComponent returns null and
            // the next line throws.
            var trans = gameObject.GetComponent<RectTransform>();
            trans.SetParent( parent, false );
            trans.SetAsLastSibling();
        }

        // Transfromの初期化
        public static void setLocalIndentity( GameObject gameObject ) {
            // Resets the transform relative to its parent: origin, no rotation, unit scale.
            Transform trans = gameObject.transform;
            trans.localPosition = Vector3.zero;
            trans.localRotation = Quaternion.identity;
            trans.localScale = Vector3.one;
        }

        // 指定されたレイヤー以下のGameObjectのレイヤーを設定する
        public static void setLayerOfTree( Transform transform, int layer ) {
            // Depth-first: the given transform itself is set first, then every descendant.
            transform.gameObject.layer = layer;
            int childCount = transform.childCount;
            for ( int i = 0; i < childCount; ++i ) {
                setLayerOfTree( transform.GetChild( i ), layer );
            }
        }
        // 階層構造の中の Material に反映する
        public static void setColor( int property, Color color, Transform root ) {
            Renderer renderer = root.GetComponent<Renderer>();
            if ( null != renderer && null != renderer.sharedMaterials ) {
                // Each non-null slot is replaced by a fresh Material copy, so the shared assets
                // and other renderers using them keep their color. Null slots stay null in the new
                // array.
                Material[] materials = new Material[ renderer.sharedMaterials.Length ];
                for ( int i = 0; i < renderer.sharedMaterials.Length; i++ ) {
                    if ( null == renderer.sharedMaterials[i] ) {
                        continue;
                    }
                    materials[i] = new Material( renderer.sharedMaterials[i] );
                    // Only copies whose shader declares the property ID are recolored; the others
                    // are assigned as plain copies.
                    if ( materials[i].HasProperty( property ) ) {
                        materials[i].SetColor( property, color );
                    }
                }
                renderer.materials = materials;
            }
            // Recurses into every child, so the whole subtree below root is processed.
            for ( int i = 0, size = root.childCount; i < size; ++i ) {
                setColor( property, color, root.GetChild( i ) );
            }
        }

        // 変数の入れ替え
        public static void swap<T>( ref T x0, ref T x1 ) {
            T t = x0;
            x0 = x1;
            x1 = t;
        }
        public static void swap<T>( T[] array, int i0, int i1 ) {
            // Indices are not checked; an out-of-range index throws from the indexer.
            T t = array[i0];
            array[i0] = array[i1];
            array[i1] = t;
        }
        public static void swap<T>( List<T> list, int i0, int i1 ) {
            T t = list[i0];
            list[i0] = list[i1];
            list[i1] = t;
        }

        // クランプ
        public static int clamp( int value, int minv, int maxv ) {
            // The minimum is tested first, so if minv exceeds maxv a low value returns minv.
            // Example: clamp(5, 0, 3) returns 3 and clamp(-2, 0, 3) returns 0.
            if ( value < minv ) { return minv; }
            if ( maxv < value ) { return maxv; }
            return value;
        }

        // 回転
        public static int rotate( int value, int size ) {
            // Wraps value into 0..size-1 by repeated adding or subtracting; rotate(-1, 5) gives 4
            // and rotate(12, 5) gives 2. size must be positive, because with zero or a negative
            // size these loops do not terminate.
            for ( ; value < 0; value += size ) { }
            for ( ; size <= value; value -= size ) { }
            return value;
        }

        public static Transform findChildRecursive( this Transform t, string name ) {
            // Transform.Find checks direct children (or a slash path) first, so an immediate child
            // wins over any deeper match. Each child's subtree is then searched depth-first in
            // sibling order, returning null when nothing matches.
            Transform ret = t.Find( name );
            if ( ret != null )
                return ret;

            for ( int i = 0; i < t.childCount; i++ ) {
                ret = findChildRecursive( t.GetChild( i ), name );
                if ( ret != null )
                    return ret;
            }
            return null;
        }
        public static T findChildRecursive<T>( this Transform t, string name ) where T : Component {
            var ret = (T)null;

            // A name match without a T component does not stop the search, which goes on into the
            // child subtrees. Each subtree yields only its first name match, so a later equally
            // named object in that subtree that carries T is not reached.
            Transform ts = t.Find( name );
            ret = ( null != ts ) ? ts.GetComponent<T>() : null;
            if ( null != ret ) {
                return ret;
            }

            for ( int i = 0; i < t.childCount; i++ ) {
                ts = findChildRecursive( t.GetChild( i ), name );
                ret = ( null != ts ) ? ts.GetComponent<T>() : null;
                if ( null != ret ) {
                    return ret;
                }
            }
            return null;
        }

        public static T findParentRecursive<T>( Transform t ) where T : Component {
            // Checks t itself before its ancestors, climbing until a T is found or the root is
            // passed. A null start returns null.
            if ( null == t ) { return null; }

            var ret = t.GetComponent<T>();
            if ( null != ret ) {
                return ret;
            }
            if ( null != t.parent ) {
                return findParentRecursive<T>( t.parent );
            }
            return null;
        }

        public static void getMaterials( List<Material> materials, Transform root ) {
            Renderer renderer = root.GetComponent<Renderer>();
            if ( null != renderer ) {
                // Reading renderer.materials gives this renderer its own material instances rather
                // than the shared assets. Results are appended without clearing the caller's list,
                // collecting the whole subtree in depth-first order.
                Material[] rendere_materials = renderer.materials;
                for ( int i = 0; i < rendere_materials.Length; ++i ) {
                    if ( null == rendere_materials[i] ) {
                        continue;
                    }
                    materials.Add( rendere_materials[i] );
                }
            }
            for ( int i = 0, size = root.childCount; i < size; ++i ) {
                getMaterials( materials, root.GetChild( i ) );
            }
        }

        public static void disableImageComponent( this Transform trans ) {
            // A null transform or a missing Image is ignored. Only the Image is disabled; the
            // GameObject stays active.
            if ( null == trans ) {
                return;
            }
            var image = trans.GetComponent<Image>();
            if ( null == image ) {
                return;
            }
            image.enabled = false;
        }

        public static void disableComponents<T>( T[] components ) where T : MonoBehaviour {
            // Elements are not null-checked, so a null entry throws.
            for ( int i = 0; i < components.Length; ++i ) {
                components[i].enabled = false;
            }
        }
        public static void disableGameObjects<T>( T[] components ) where T : MonoBehaviour {
            for ( int i = 0; i < components.Length; ++i ) {
                components[i].gameObject.SetActive( false );
            }
        }

        public static void unloadUnusedAssets() {
            Resources.UnloadUnusedAssets();
        }

        public static bool isBlinkDisp( Stopwatch timer ) {
            // 0.002 times the milliseconds counts half-second steps, and even steps return true.
            // For example, 0–499 ms gives true, 500–999 ms false and 1000 ms true again, a
            // one-second blink cycle.
            int time = (int)( 0.002f * timer.ElapsedMilliseconds );
            return ( 0 == ( time & 1 ) );
        }

        public static int addClamped( int x, int add, int max ) {
            // Compares the headroom max − x with add instead of computing x + add first, so the
            // sum cannot overflow. Example: x=90, add=20, max=100 gives headroom 10 < 20 and
            // returns 100, while add=5 returns 95.
            int sub = max - x;
            return ( sub < add ) ? max : x + add;
        }
        public static long addClamped( long x, long add, long max ) {
            long sub = max - x;
            return ( sub < add ) ? max : x + add;
        }
        public static int subClamped( int x, int sub ) {
            // Floors the result at zero; subClamped(3, 5) returns 0.
            return ( x < sub ) ? 0 : x - sub;
        }
        public static long subClamped( long x, long sub ) {
            return ( x < sub ) ? 0 : x - sub;
        }

        // Texture2D から Sprite の生成
        public static Sprite createSprite( Texture2D texture, Rect rect, Vector2 pivot ) {
            return Sprite.Create( texture, rect, pivot );
        }
        public static Sprite createSprite( Texture2D texture ) {
            if ( null == texture ) {
                return null;
            }
            // Uses the whole texture with a centered pivot; a null texture yields null instead of
            // a sprite.
            Rect rect = new Rect( 0.0f, 0.0f, texture.width, texture.height );
            Vector2 pivot = new Vector2( 0.5f, 0.5f );
            return createSprite( texture, rect, pivot );
        }

        // 文字を整形
        private static int getRanks( int value ) {
            // Counts decimal digits and treats zero and negatives as one digit: 1234 gives 4 and 0
            // gives 1.
            if ( value <= 0 ) {
                return 1;
            }
            int ranks = 0;
            for ( ; 0 < value; value /= 10 ) {
                ++ranks;
            }
            return ranks;
        }
        public static string formatPaddingZero( StringBuilder stringBuilder, int value, int padZero, int padSpace ) {
            // Clears the caller's builder first. The builder keeps the result afterwards, so
            // toFullWidth can convert it in place.
            stringBuilder.Length = 0;

            int ranks = getRanks( value );
            // Negative values print as a single 0; positive ones are built by prepending digits
            // from the least significant.
            if ( value <= 0 ) {
                stringBuilder.Append( '0' );
            } else {
                for ( ; 0 < value; value /= 10 ) {
                    int now = ( value % 10 );
                    stringBuilder.Insert( 0, now );
                }
            }

            // Zero padding is applied first, then spaces outside it. Example: value 42, padZero 4,
            // padSpace 6 gives "42", then "0042", then "  0042".
            ranks = Mathf.Max( ranks, padZero );
            while ( stringBuilder.Length < ranks ) {
                stringBuilder.Insert( 0, '0' );
            }

            ranks = Mathf.Max( ranks, padSpace );
            while ( stringBuilder.Length < ranks ) {
                stringBuilder.Insert( 0, ' ' );
            }
            return stringBuilder.ToString();
        }
        public static string formatPaddingSpace( StringBuilder stringBuilder, string value, int padSpace ) {
            stringBuilder.Length = 0;
            stringBuilder.Append( value );

            // Right-aligns the text with leading spaces to at least padSpace characters, keeping
            // longer strings whole; "ab" with 4 gives "  ab".
            int ranks = value.Length;
            ranks = Mathf.Max( ranks, padSpace );
            while ( stringBuilder.Length < ranks ) {
                stringBuilder.Insert( 0, ' ' );
            }
            return stringBuilder.ToString();
        }

        public static string toFullWidth( StringBuilder stringBuilder ) {
            // Rewrites ASCII digits in place through the table and leaves every other character.
            // Unlike the formatters, it does not clear the builder and acts on whatever text it
            // already holds.
            for ( int i = 0; i < stringBuilder.Length; ++i ) {
                if ( '0' <= stringBuilder[i] && stringBuilder[i] <= '9' ) {
                    int value = stringBuilder[i] - '0';
                    stringBuilder[i] = FullWidthNumberes[value];
                }
            }
            return stringBuilder.ToString();
        }

        // エスケープされた改行を改行文字に変換する
        public static string removeLineFeedEscape( StringBuilder stringBuilder, string text ) {
            stringBuilder.Length = 0;
            for ( int i = 0; i < text.Length; ++i ) {
                char c = text[i];
                // A backslash followed by r or n becomes a real CR or LF. Any other escaped
                // character, including a second backslash, is kept as both characters and skipped
                // over, so a doubled backslash before n stays a backslash pair plus a plain n. A
                // backslash at the very end is copied unchanged.
                if ( '\\' == c && ( i + 1 ) < text.Length ) {
                    ++i;
                    c = text[i];
                    switch ( c ) {
                    case 'r': stringBuilder.Append( '\r' ); break;
                    case 'n': stringBuilder.Append( '\n' ); break;
                    default:
                        stringBuilder.Append( '\\' );
                        stringBuilder.Append( c );
                        break;
                    }
                } else {
                    stringBuilder.Append( c );
                }
            }
            return stringBuilder.ToString();
        }

        // 改行潰しのエスケープ文字を削除する
        public static string removeEscapedLineFeed( StringBuilder stringBuilder, string text ) {
            stringBuilder.Length = 0;
            for ( int i = 0; i < text.Length; ++i ) {
                char c = text[i];
                // Same scan as removeLineFeedEscape, but the backslash-r and backslash-n pairs are
                // dropped entirely instead of becoming line breaks; other escapes are kept.
                if ( '\\' == c && ( i + 1 ) < text.Length ) {
                    ++i;
                    c = text[i];
                    switch ( c ) {
                    case 'r': break;
                    case 'n': break;
                    default:
                        stringBuilder.Append( '\\' );
                        stringBuilder.Append( c );
                        break;
                    }
                } else {
                    stringBuilder.Append( c );
                }
            }
            return stringBuilder.ToString();
        }

        // 改行を削除する
        public static string removeLineFeed( StringBuilder stringBuilder, string text ) {
            stringBuilder.Length = 0;
            for ( int i = 0; i < text.Length; ++i ) {
                char c = text[i];
                // Removes actual CR and LF characters, not escape sequences.
                if ( '\r' != c && '\n' != c ) {
                    stringBuilder.Append( c );
                } else {
                    continue;
                }
            }
            return stringBuilder.ToString();
        }
    }

    /// <summary>
    /// Three-part version held in unsigned fields and compared through Code.
    /// </summary>
    public struct Version {
        private uint major_;
        private uint minor_;
        private uint release_;

        // コンストラクタ
        public Version( uint major, uint minor, uint release ) {
            major_ = major;
            minor_ = minor;
            release_ = release;
        }

        public override string ToString() {
            // Minor and release print with at least two digits, so Version(1, 2, 3) gives
            // "1.02.03".
            return string.Format( "{0}.{1:00}.{2:00}", major_, minor_, release_ );
        }

        // 文字列からの変換
        public static bool TryParse( string s, out Version result ) {
            // result is set to 0.00.00 first so it is defined on every false return.
            result = new Version();

            if ( string.IsNullOrEmpty( s ) ) {
                return false;
            }

            char[] split = new char[] { '.' };
            string[] tokens = s.Split( split, System.StringSplitOptions.RemoveEmptyEntries );
            if ( tokens.Length < 3 ) {
                return false;
            }

            // それぞれの要素をパースして生成できないならダメ
            uint major = 0;
            if ( !uint.TryParse( tokens[0], out major ) ) {
                return false;
            }
            uint minor = 0;
            if ( !uint.TryParse( tokens[1], out minor ) ) {
                return false;
            }
            uint release = 0;
            if ( !uint.TryParse( tokens[2], out release ) ) {
                return false;
            }

            result = new Version( major, minor, release );
            return true;
        }

        // MAJOR
        public uint Major { get { return major_; } }
        // MINOR
        public uint Minor { get { return minor_; } }
        // RELEASE
        public uint Release { get { return release_; } }
        // コード
        public uint Code { get { return major_ * 1000 * 1000 + minor_ * 1000 + release_; } }

        // 比較
        public static bool equals( Version v0, Version v1 ) { return v0.Code == v1.Code; }
        /// <summary>
        /// Ordering uses Code, which packs the fields into three-digit slots, so 1.02.03 becomes
        /// 1002003. This matches field-by-field order only while minor and release stay below 1000.
        /// </summary>
        public static bool operator <( Version v0, Version v1 ) { return v0.Code < v1.Code; }
        public static bool operator >( Version v0, Version v1 ) { return v0.Code > v1.Code; }
        public static bool operator <=( Version v0, Version v1 ) { return v0.Code <= v1.Code; }
        public static bool operator >=( Version v0, Version v1 ) { return v0.Code >= v1.Code; }
    }

    /// <summary>
    /// Native Windows helpers. DriveType lists the values GetDriveTypeA returns.
    /// </summary>
    public class Win32 {

        #region 構造体

        // ドライブの種類
        public enum DriveType {
            DRIVE_UNKNOWN = 0,
            DRIVE_NO_ROOT_DIR = 1,
            DRIVE_REMOVABLE = 2,
            DRIVE_FIXED = 3,
            DRIVE_REMOTE = 4,
            DRIVE_CDROM = 5,
            DRIVE_RAMDISK = 6
        }

        // ドライブ情報
        public struct DriveInfo {
            /// <summary>
            /// type_ holds the raw GetDriveTypeA result, to be compared with DriveType values. A
            /// default DriveInfo has no name and so is not IsValid.
            /// </summary>
            public uint type_;
            public string name_;
            public string volumeName_;

            // 有効性
            public bool IsValid { get { return !string.IsNullOrEmpty( name_ ); } }
        }
        #endregion // 構造体

        #region 外部アセンブリ
        [DllImport( "user32.dll" )]
        private static extern System.IntPtr GetActiveWindow();

        //! ウインドウのクラス名を取得する
        [DllImport( "user32.dll" )]
        private static extern int GetClassName( System.IntPtr hWnd, StringBuilder lpClassName, int nMaxCount );

        // フィードバック
        public const int FEEDBACK_TOUCH_CONTACTVISUALIZATION =  ( 1 );
        public const int FEEDBACK_PEN_BARRELVISUALIZATION = ( 2 );
        public const int FEEDBACK_PEN_TAP = ( 3 );
        public const int FEEDBACK_PEN_DOUBLETAP =( 4 );
        public const int FEEDBACK_PEN_PRESSANDHOLD =( 5 );
        public const int FEEDBACK_PEN_RIGHTTAP =( 6 );
        public const int FEEDBACK_TOUCH_TAP =( 7 );
        public const int FEEDBACK_TOUCH_DOUBLETAP = ( 8 );
        public const int FEEDBACK_TOUCH_PRESSANDHOLD = ( 9 );
        public const int FEEDBACK_TOUCH_RIGHTTAP = ( 10 );
        public const int FEEDBACK_GESTURE_PRESSANDTAP =( 11 );

        // ウインドウにフィードバックの設定
        [DllImport( "user32.dll" )]
        private static extern bool SetWindowFeedbackSetting( System.IntPtr hwnd, int feedback, uint dwFlags, uint size, ref bool configuration );

        // ドライブの情報席
        [DllImport( "Kernel32.dll" )]
        private static extern uint GetDriveTypeA( string rootPathName );
        // ボリューム情報取得
        [DllImport( "Kernel32.dll" )]
        private static extern int GetVolumeInformationA( string lpRootPathName
                                                        , StringBuilder lpVolumeNameBuffer, uint nVolumeNameSize
                                                        , ref uint lpVolumeSerialNumber
                                                        , ref uint lpMaximumComponentLength, ref uint lpFileSystemFlags
                                                        , StringBuilder lpFileSystemNameBuffer, uint nFileSystemNameSize );
        #endregion

        // フィードバックの設定を書き込む
        public static bool WindowFeedbackSetting {
            // Nothing is set unless the OS string reads "Windows N ..." with a number N of at
            // least 8. A string such as "Windows 10 (...)" yields 10 and proceeds, "Windows 7 ..."
            // yields 7 and returns, and a non-numeric word after "Windows " fails to parse and
            // returns.
            set {
                // OSが**Win8以前なら恐らく不要な処理なので負荷軽減のため先に判定してしまう
                string osName = SystemInfo.operatingSystem;
                if ( !osName.StartsWith( "Windows " ) ) {
                    return;
                }
                osName = osName.Substring( "Windows ".Length );
                for ( int i = 0; i < osName.Length; ++i ) {
                    if ( ' ' == osName[i] ) {
                        osName = osName.Substring( 0, i );
                        break;
                    }
                }
                int version = 0;
                if ( !int.TryParse( osName, out version ) ) {
                    return;
                }
                if ( version < 8 ) {
                    return;
                }

                // 物理ウインドウの取得
                System.IntPtr hWnd = GetActiveWindow();
                // Uses the active window of the calling thread; with none, nothing is set.
                if ( System.IntPtr.Zero == hWnd ) {
                    return;
                }

                // TAPのフィードバックを設定する
                // タッチ
                if ( !SetWindowFeedbackSetting( hWnd, FEEDBACK_TOUCH_CONTACTVISUALIZATION, ( 0 ), 0x00000004, ref value ) ) {
                    return;
                }
                if ( !SetWindowFeedbackSetting( hWnd, FEEDBACK_TOUCH_TAP, ( 0 ), 0x00000004, ref value ) ) {
                    return;
                }
                if ( !SetWindowFeedbackSetting( hWnd, FEEDBACK_TOUCH_DOUBLETAP, ( 0 ), 0x00000004, ref value ) ) {
                    return;
                }
                if ( !SetWindowFeedbackSetting( hWnd, FEEDBACK_TOUCH_PRESSANDHOLD, ( 0 ), 0x00000004, ref value ) ) {
                    return;
                }
                if ( !SetWindowFeedbackSetting( hWnd, FEEDBACK_TOUCH_RIGHTTAP, ( 0 ), 0x00000004, ref value ) ) {
                    return;
                }
                if ( !SetWindowFeedbackSetting( hWnd, FEEDBACK_GESTURE_PRESSANDTAP, ( 0 ), 0x00000004, ref value ) ) {
                    return;
                }
            }
        }

        // ドライブ情報の取得
        public static DriveInfo[] getDriveInfo() {
            // Passed to GetVolumeInformationA as the builder's capacity.
            const uint VOLUME_MAX_LENGTH = 256;

            StringBuilder volumeName = new StringBuilder( (int)VOLUME_MAX_LENGTH );
            uint serialNumber = 0;
            uint maximumComponentLength = 0;
            uint systemFlags = 0;

            // One entry per logical drive, in GetLogicalDrives order.
            string[] names = Directory.GetLogicalDrives();
            DriveInfo[] output = new DriveInfo[names.Length];
            for ( int i = 0; i < names.Length; ++i ) {
                output[i].type_ = GetDriveTypeA( names[i] );
                output[i].name_ = names[i];

                // One builder is reused for every drive, and its length is cleared before each
                // call.
                volumeName.Length = 0;
                GetVolumeInformationA( names[i]
                                                                    , volumeName, (uint)volumeName.Capacity
                                                                    , ref serialNumber
                                                                    , ref maximumComponentLength, ref systemFlags
                                                                    , null, 0 );
                output[i].volumeName_ = volumeName.ToString();
            }

            return output;
        }

        /// <summary>
        /// Capacity of the builder handed to getDeviceInfo.
        /// </summary>
        private const int MaxDeviceInfoSize = 128;

        //! ドライブスロットからシリアルを取得する
        [DllImport( "win32" )]
        private static extern int getDeviceInfo( StringBuilder deviceInfo, int volume );

        public static string getDeviceSerial( int volume ) {
            StringBuilder deviceInfo = new StringBuilder( MaxDeviceInfoSize );

            // A nonzero native result returns the filled text; zero returns an empty string.
            if ( getDeviceInfo( deviceInfo, volume ) != 0 ) {
                return deviceInfo.ToString();
            } else {
                return string.Empty;
            }
        }
    }
}
