/*
 * Defines the value types of a scene graph (pixel sizes and positions, byte colours, texture
 * transforms, source images, icons, logic commands) and the Base component node that every scene
 * element derives from. Base tracks weekly timers per parameter, and it recomputes its own hidden
 * and disabled state whenever it or a component it is linked to reports a value change. The
 * SceneGraph instance methods turn JSON icon entries into Icon objects, register their source
 * images, load image bytes from the database path, and index components in the Scene by reference,
 * tag and logic role. m_mapIconsPans must be filled before parse_icon runs, and parse_icon
 * registers images in m_scene.images before load_images_from_db runs, since loading only acts on
 * registered ids. destroy_parse_source_data then drops the parse-time caches and leaves the Scene
 * intact.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using syvelin.Storage;
using static syvelin.Storage.Data;

namespace syvelin.Eden
{
    public partial class SceneGraph
    {

        #region Class data

        /// <summary>
        /// Database location passed to every image load in load_images_from_db.
        /// </summary>
        private string                                              m_dbPath                = "";

        /// <summary>
        /// Parse-time JSON state; destroy_parse_source_data clears this dictionary in place and
        /// then drops the reference.
        /// </summary>
        private Dictionary<string, object>                          m_jsonRoot              = null;
        /// <summary>
        /// Parse-time JSON list; destroy_parse_source_data empties it and sets it to null.
        /// </summary>
        private List<object>                                        m_jsonIconsPans         = null;
        /// <summary>
        /// Parse-time JSON node; destroy_parse_source_data empties it and sets it to null.
        /// </summary>
        private Dictionary<string, object>                          m_jsonCurrentUser       = null;
        /// <summary>
        /// JSON component objects keyed by string; emptied by destroy_parse_source_data but the
        /// dictionary itself is kept.
        /// </summary>
        private Dictionary<string, Dictionary<string,object>>       m_jsonComponents        = new Dictionary<string, Dictionary<string,object>>();
        /// <summary>
        /// Components grouped under a string key; emptied by destroy_parse_source_data.
        /// </summary>
        private Dictionary<string, List<Base>>                      m_linkedComponents      = new Dictionary<string, List<Base>>();
        /// <summary>
        /// Maps an icon's srcId to its SourceImage. parse_icon needs every srcId it meets to be
        /// present here, otherwise it raises an error that its own catch logs.
        /// </summary>
        private Dictionary<string, SourceImage>                     m_mapIconsPans          = new Dictionary<string,SourceImage>();
        /// <summary>
        /// Per component list of string keys; emptied by destroy_parse_source_data.
        /// </summary>
        private Dictionary<Base, List<string>>                      m_gui_linked_components = new Dictionary<Base, List<string>>();

        private int                                                 m_serverV0              = 0;
        private int                                                 m_serverV1              = 0;
        private int                                                 m_serverV2              = 0;
        private string                                              m_serverPatch           = "";

        /// <summary>
        /// Scene that receives parsed components and images; parse_icon and the scene_update
        /// helpers dereference it without checking it first.
        /// </summary>
        private Scene                                               m_scene                 = null;

        private Tree                                                m_root                  = new Tree();

        #endregion

        #region public class Color

        /// <summary>
        /// Integer width and height in pixels. Init and Clone give value-like copies, so a clone
        /// can be changed without touching the source.
        /// </summary>
        public class SizePx
		{
            public int w                = 0;
            public int h                = 0;

            public void                 Init() 
            {
                w = h = 0;
            }

            /// <summary>
            /// Builds a fresh instance rather than returning this, so callers such as Icon.Clone
            /// get an independent copy.
            /// </summary>
            public SizePx				Clone()
			{
				SizePx					kClone;

				kClone				= new SizePx();
				kClone.Init();
				kClone.w			= w;
				kClone.h			= h;
				return kClone;
			}

            public override string      ToString()
            {
                return string.Format("[SizePx][{0}x{1}]", w, h);
            }
        }

        /// <summary>
        /// Integer pixel coordinate. Icon positions hold negative offsets into an icon sheet, which
        /// is why ComputerIndex divides them by the negated icon size.
        /// </summary>
        public class PositionPx
		{
            public int x = 0;
            public int y = 0;

            public void Init() 
            {
                x = y = 0;
            }

            /// <summary>
            /// Returns a new instance with the same coordinates, so edits to the copy never reach
            /// the source.
            /// </summary>
            public PositionPx			Clone()
			{
				PositionPx				kClone;

				kClone				= new PositionPx();
				kClone.Init();
				kClone.x			= x;
				kClone.y			= y;
				return kClone;
			}

            public override string ToString()
            {
                return string.Format("[PositionPx][{0},{1}]", x, y);
            }
        }

        /// <summary>
        /// RGBA colour with one byte per channel; parse_icon always sets alpha to 255.
        /// </summary>
        public class ColorByte
        {
            public byte r = 0;
            public byte g = 0;
            public byte b = 0;
            public byte a = 0;

            public void Init()
            {
                r = g = b = a = 0;
            }

            /// <summary>
            /// Copies all four channels into a new instance.
            /// </summary>
            public ColorByte Clone()
            {
                ColorByte kClone;

                kClone = new ColorByte();
                kClone.Init();
                kClone.r = r;
                kClone.g = g;
                kClone.b = b;
                kClone.a = a;
                return kClone;
            }
        }

        /// <summary>
        /// Floating point width and height; Base.scaleSize uses this type and CopyFrom clones it.
        /// </summary>
        public class SizeUnit
        {
            public float w = 0;
            public float h = 0;

            public void Init() 
            {
                w = h = 0;
            }

            public SizeUnit Clone()
            {
                SizeUnit kClone;

                kClone = new SizeUnit();
                kClone.Init();
                kClone.w = w;
                kClone.h = h;
                return kClone;
            }
        }

        #endregion

        #region public class TextureTransform

        /// <summary>
        /// Where an icon sits inside its sheet, kept both as fractions of the canvas (size, offset)
        /// and in pixels (pixelPosition, pixelSize). Icon.ComputeTextureTransform fills it in.
        /// </summary>
        public class TextureTransform
        {
            public float[]          size                = new float[2];
            public float[]          offset              = new float[2];

            public PositionPx       pixelPosition       = new PositionPx();
            /// <summary>
            /// pixelSize reuses PositionPx, so x holds the width and y holds the height.
            /// </summary>
            public PositionPx       pixelSize           = new PositionPx();

            public void Init()
            {
                size[0] = 
                    size[1] = 
                    offset[0] = offset[1] = 0;

                pixelPosition.Init();
                pixelSize.Init();
            }

            /// <summary>
            /// The float arrays are cloned so that the copy and the source do not share the same
            /// size and offset arrays.
            /// </summary>
            public TextureTransform Clone()
            {
                TextureTransform kClone;

                kClone = new TextureTransform();
                kClone.Init();
                kClone.size = (float[])size.Clone();
                kClone.offset = (float[])offset.Clone();
                kClone.pixelPosition = pixelPosition.Clone();
                kClone.pixelSize = pixelSize.Clone();
                return kClone;
            }
        }

        #endregion

        #region public class SourceImage

        /// <summary>
        /// A loaded image, plus an optional image for the selected state. When isIcons is set,
        /// iconsSize gives the size of the cells in the sheet.
        /// </summary>
        public class SourceImage
        {
            public string           id                  = "";
            public string           path                = "";
            public string           pathSelected        = "";
            public byte[]           data                = null;
            public byte[]           dataSelected        = null;
            public SizePx           imageSize           = new SizePx();
            public SizePx           iconsSize           = new SizePx();
            public bool             isIcons             = false;

            /// <summary>
            /// Resets the two sizes field by field and keeps the existing SizePx objects, so any
            /// other holder of those objects sees the zeros.
            /// </summary>
            public void Init()
            {
                id = "";
                path = "";
                pathSelected = "";
                data = null;
                dataSelected = null;
                imageSize.w = 
                    imageSize.h =
                    iconsSize.w =
                    iconsSize.h = 0;
                isIcons = false;
            }

            public override string ToString()
            {
                return string.Format("[SourceImage][id={0},path={1},pathSelected={2},isIcons={3},imageSize={4},iconsSize={5}]", id, path, pathSelected, isIcons, imageSize, iconsSize);
            }
        }

        #endregion

        #region public class Icon

        /// <summary>
        /// One sprite cut from a sheet: its pixel position and size in the sheet, the sheet size
        /// (canvasSize), a tint colour, and the srcId of the SourceImage it comes from.
        /// </summary>
        public class Icon
        {
            public string               name                = "";                   
            public TextureTransform     textureTransform    = new TextureTransform();
            public PositionPx           position            = new PositionPx();
            public ColorByte            color               = new ColorByte();
            public SizePx               size                = new SizePx();
            public SizePx               canvasSize          = new SizePx();
            public float                scaleFactor         = 1.0f;
            public bool                 enableColors        = false;
            public int                  status              = 0;
            public int                  index               = 0;
            public string               srcId               = "";

            public void Init() 
            {
                name = "";
                textureTransform.Init();
                position.Init();
                color.Init();
                size.Init();
                canvasSize.Init();
                scaleFactor = 1.0f;
                enableColors = false;
                status = 0;
                index = 0;
                srcId = "";
            }

            /// <summary>
            /// Deep copy: every nested object is cloned, so changing the clone's transform or
            /// position never alters the source icon.
            /// </summary>
            public Icon Clone()
            {
                Icon kClone;

                kClone = new Icon();
                kClone.Init();
                kClone.name = name;
                kClone.textureTransform = textureTransform.Clone();
                kClone.position = position.Clone();
                kClone.color = color.Clone();
                kClone.size = size.Clone();
                kClone.canvasSize = canvasSize.Clone();
                kClone.scaleFactor = scaleFactor;
                kClone.enableColors = enableColors;
                kClone.status = status;
                kClone.index = index;
                kClone.srcId = srcId;
                return kClone;
            }

            /// <summary>
            /// Turns the icon's pixel position into a cell number, counted row by row across the
            /// sheet. Example: canvas width 256 and icon 32x32 give 8 cells per line; position
            /// (-64,-32) gives column 2 and row 1, so index = 2 + 1*8 = 10. Integer division throws
            /// DivideByZeroException when the icon width or height is zero.
            /// </summary>
            public static void ComputerIndex(Icon icon)
            {
                int numPerLine, p, x, y;

                // Integer division, so a canvas that is not a whole multiple of the icon width
                // drops the partial column.
                numPerLine = icon.canvasSize.w / icon.size.w;
                // Positions are negative, so dividing by the negated size gives a non-negative
                // column; -64 / -32 = 2.
                x = icon.position.x / (-icon.size.w);
                y = icon.position.y / (-icon.size.h);
                p = x + y * numPerLine;

                icon.index = p;
            }

            /// <summary>
            /// Fills the icon's texture transform from its position, size and canvasSize, then
            /// recomputes its index. The U offset is measured from the left edge and the V offset
            /// from the bottom edge. Example with canvas 256x256, icon 32x32 and position
            /// (-64,-32): size = (0.125,0.125), offset = (0.25,0.75), pixelPosition = (64,192),
            /// pixelSize = (32,32), index = 10.
            /// </summary>
            public static void ComputeTextureTransform(Icon icon)
            {
                float w, h, tmpX, tmpY, tmpW, tmpH;

                w = icon.canvasSize.w;
                h = icon.canvasSize.h;

                // Icon size as a fraction of the canvas; 32/256 = 0.125.
                icon.textureTransform.size[0] = (float)icon.size.w / w;
                icon.textureTransform.size[1] = (float)icon.size.h / h;

                // (w - (w - x)) reduces to x, so this works out to -(x % w). The C# remainder
                // keeps the sign of the dividend: -64 % 256 = -64, which turns into 64, the left
                // pixel edge of the cell.
                tmpX = (w - ((w - icon.position.x))) % w * (-1.0f);
                tmpY = (h - ((h - icon.position.y))) % h * (-1.0f);
                // Right and bottom pixel edges of the cell in top-down coordinates; 64 + 32 = 96
                // and 32 + 32 = 64.
                tmpW = tmpX + icon.size.w;
                tmpH = tmpY + icon.size.h;

                // Flips vertically so the edges count from the bottom of the canvas: 256 - 64 =
                // 192 gives the cell's lower edge.
                tmpY = h - tmpY;
                tmpH = h - tmpH;
                // Normalises to the 0..1 range of the canvas; 64/256 = 0.25 and 192/256 = 0.75.
                tmpX /= w;
                tmpY /= h;
                tmpW /= w;
                tmpH /= h;

                icon.textureTransform.offset[0] = tmpX;
                // The V offset takes the flipped lower edge, so the origin is bottom-left.
                icon.textureTransform.offset[1] = tmpH;

                // Converts back to pixels with truncation toward zero: 0.25*256 = 64 and 0.75*256
                // = 192.
                icon.textureTransform.pixelPosition.x = (int)(tmpX * (float)icon.canvasSize.w);
                icon.textureTransform.pixelPosition.y = (int)(tmpH * (float)icon.canvasSize.h);
                icon.textureTransform.pixelSize.x = icon.size.w;
                icon.textureTransform.pixelSize.y = icon.size.h;

                // Runs last, after the transform, because it reads the same position, size and
                // canvasSize.
                ComputerIndex(icon);
            }
        }

        #endregion

        #region public class LogicCommand

        /// <summary>
        /// A named command with a single argument string, plus a flag saying whether the caller
        /// expects a reply.
        /// </summary>
        public class LogicCommand
        {
            public bool wantsReturn = false;
            public string command = "";
            public string args = "";

            public void Init()
            {
                wantsReturn = false;
                command = "";
                args = "";
            }

            public override string ToString()
            {
                return string.Format("[LogicCommand] wantsReturn={0},command={1},args={2}", 
                    wantsReturn, 
                    command, 
                    args);
            }
        }

        #endregion

        #region public class Base

        /// <summary>
        /// Base node of the scene tree for every component. It holds display data (icons, position,
        /// scale, view mode), the rules that hide or disable it from another component's value, and
        /// the weekly timers bound to the numeric parameter id in reference.
        /// </summary>
        public class Base : Tree
        {
            #region Class data

            public   string                             name                             = "";                      // -Parameter Name-
            public   string                             usertitle                           = "";                      // -Parameter title-

            /// <summary>
            /// Each tag also indexes the component in Scene.componentsTags through
            /// scene_update_component_reference.
            /// </summary>
            public   string[]                           tags                             = null;                    // -tag
            /// <summary>
            /// Key for the Scene component maps; timer code parses it as an unsigned integer
            /// parameter id.
            /// </summary>
            public   string                             reference                        = "";                       // -Glcd Reference-
            public   int                                uiLevel                          = 0;                        // -level
            public   EGfxStyle                          eGfxStyle                        = EGfxStyle.Icon;           // -Gfx Style :scale, icon, none?
            public   bool                               withoutCache                        = false;                    // -no cache storage
            public   bool                               boldText                         = false;                    // -enable bold text for Displaytext show mode
            public   List<Icon>                         icons                            = new List<Icon>();         // -Icons
            public   PositionPx                         position                         = new PositionPx();         // -Position
            public   float                              scaleFactor                      = 1.0f;                     // -Scale factor
            public   SizeUnit                           scaleSize                        = new SizeUnit();           // -scaleSize                
            public   EComponentGuiViewMode              viewMode                         = EComponentGuiViewMode.Classic;//
            /// <summary>
            /// When the component receives its own value, the words "always" and "never" (any case)
            /// force the state instead of naming a reference.
            /// </summary>
            public   string                             hideIcon                         = "";                       // hide icon when component reference emit EComponentGuiViewMode.Hide
            public   string                             hideIconValue                    = "";                       // hideIcon value
            public   string                             disableIcon                      = "";                       // disable icon when component reference emit EComponentGuiViewMode.Hide
            public   string                             disableIconValue                 = "";                       // disableIcon value
            public   string                             accessPassword                   = "";                       // Password required to read or modify the parameter and logic tree
            public   bool                               readOnly                         = false;                    // Read only parameter
            public   bool                               disableCircle                    = false;                    // Disable circle gui in scaleGroup
            public   bool                               isDisable                        = false;
            public   bool                               isHide                           = false;

            /// <summary>
            /// Recomputed by the timer branch of SetValue by scanning every week timer for events.
            /// </summary>
            public   bool                               isTimed                          = false;                    // If at least one event has an item

            public bool   isWaitingResponse
            {
                get { return m_isWaitingResponse; }
            }

            protected  bool                             m_isWaitingResponse              = false;                    // Parameter become disable to wait to a response

            // -events-

            public delegate void PtrOnValueChangeCallback(Base sender, EChanger eChanger);
            protected  PtrOnValueChangeCallback         m_onValueChangeCallback          = null;

            public   PtrOnValueChangeCallback           onValueChangeCallback
            {
                get { return m_onValueChangeCallback; }
                set { m_onValueChangeCallback = value; }
            }

            /// <summary>
            /// Created lazily, and only when reference parses as a uint; it stays null for
            /// non-numeric references.
            /// </summary>
            private SceneWeekTimerCollection            m_timers                         = null;
            /// <summary>
            /// Timer week id -&gt; true while a change sent through SetTimer has no response yet.
            /// Filled once with false for each timer when m_timers is created.
            /// </summary>
            private Dictionary<uint, bool>              m_watingTimerResponse            = new Dictionary<uint,bool>();

            private PtrOnTimerChangeCallback            m_onTimerChangeCallback          = null;

            /// <summary>
            /// Copies the given collection and binds the copy to this parameter id. Example:
            /// reference "42" binds pid 42, while reference "abc" leaves the timers unset.
            /// Dictionary.Add throws ArgumentException if a timer id is already tracked.
            /// </summary>
            public void                                 SetTimers(SceneWeekTimerCollection timers)
            {
                uint                                    pid;
                uint[]                                  kTimerWeek;
                int                                     i;

                if (uint.TryParse(reference, out pid))
                {
                    m_timers = new SceneWeekTimerCollection(timers);
                    m_timers.SetParameterID(pid);

                    // Every timer of the collection starts out not waiting for a response.
                    kTimerWeek = m_timers.GetAllTimersWeekIDs();
                    for (i = 0; i < kTimerWeek.Length; i++)
                    {
                        m_watingTimerResponse.Add(kTimerWeek[i], false);
                    }
                }
            }

            /// <summary>
            /// Returns the timers and builds them from the scene's shared collection on first use.
            /// It returns null when reference is not numeric, because nothing is created then.
            /// </summary>
            public SceneWeekTimerCollection             GetTimers()
            {
                uint                                    pid;
                uint[]                                  kTimerWeek;
                int                                     i;

                if (m_timers == null)
                {
                    if (uint.TryParse(reference, out pid))
                    {
                        m_timers = new SceneWeekTimerCollection(scene.timers);
                        m_timers.SetParameterID(pid);

                        kTimerWeek = m_timers.GetAllTimersWeekIDs();
                        for (i = 0; i < kTimerWeek.Length; i++)
                        {
                            m_watingTimerResponse.Add(kTimerWeek[i], false);
                        }
                    }
                }
                return m_timers;
            }

            /// <summary>
            /// With a timer, returns that timer's waiting flag, or false if the timer is not
            /// tracked. Without one, returns true only when at least one timer is tracked and all
            /// of them are waiting; for example, 2 of 3 waiting gives false.
            /// </summary>
            public bool                                 IsWaitingTimerResponse(SceneWeekTimer timer = null)
            {
                int                                     nbWaiting;

                if (timer != null)
                {
                    if (m_watingTimerResponse.ContainsKey(timer.tid))
                    {
                        return m_watingTimerResponse[timer.tid];
                    }
                }
                else
                {
                    // Counts the waiting entries and compares the count with the total, which is
                    // the same as asking that all entries are true.
                    nbWaiting = 0;
                    if (m_watingTimerResponse.Count > 0)
                    {
                        foreach (KeyValuePair<uint, bool> kKeyValue in m_watingTimerResponse)
                        {
                            if (kKeyValue.Value)
                            {
                                nbWaiting += 1;
                            }
                        }
                        // Reached only when Count is above zero, so an empty map falls through to
                        // false.
                        return nbWaiting == m_watingTimerResponse.Count;
                    }
                }
                return false;
            }

            public delegate void PtrOnTimerChangeCallback(Base sender, SceneWeekTimer oTimer, EChanger eChanger);
            public PtrOnTimerChangeCallback             onTimerChangeCallback
            {
                get { return m_onTimerChangeCallback; }
                set { m_onTimerChangeCallback = value; } 
            }

            protected PtrOnValueChangeCallback          m_onLinkValueChangeCallback      = null;

            public   PtrOnValueChangeCallback           onLinkValueChangeCallback        
            {
                get { return m_onLinkValueChangeCallback; }
                set { m_onLinkValueChangeCallback = value; }
            }

            /// <summary>
            /// Makes this node follow another component. Each value change of linkedParameter
            /// re-evaluates this node's hide and disable rules against the sender, then forwards
            /// the event to onLinkValueChangeCallback. Every call adds one more handler and no
            /// shown code removes it.
            /// </summary>
            public void                                 SetLinkWith(Base linkedParameter)
            {
                // += goes through the property getter and setter, which combines the new delegate
                // with any handlers already stored on linkedParameter.
                linkedParameter.onValueChangeCallback += (Base sender, EChanger eChanger) =>
                                                         {
                                                             // Runs before the forwarded callback, so listeners
                                                             // see the updated isHide and isDisable.
                                                             compute_gui_behaviour(sender);

                                                             if (m_onLinkValueChangeCallback != null)
                                                             {
                                                                 m_onLinkValueChangeCallback(sender, eChanger);
                                                             }
                                                         };
            }

            /// <summary>
            /// Re-evaluates the hide and disable rules using this node's own value and raises
            /// onGuiBehaviourChangeCallback.
            /// </summary>
            public void                                 ComputeGuiBehaviour()
            {
                compute_gui_behaviour(this);
            }

            public delegate void                        PtrOnGuiBehaviourChangeCallback(Base sender);
            protected PtrOnGuiBehaviourChangeCallback   m_onGuiBehaviourChangeCallback   = null;

            public PtrOnGuiBehaviourChangeCallback      onGuiBehaviourChangeCallback
            {
                get { return m_onGuiBehaviourChangeCallback; }
                set { m_onGuiBehaviourChangeCallback = value; }
            }

            protected bool                              m_isLogicComponent              = false;

            public   bool                               isLogicComponent
            {
                get { return m_isLogicComponent; }
            }

            public   virtual EType                      eType                            { get { return EType.Base; } }



            protected  Scene                            m_scene                          = null;

            public   Scene                              scene                            { get { return m_scene; } }

            #endregion

            #region methods

            /// <summary>
            /// Keeps the owning scene; GetTimers and the timer branch of SetValue read scene.timers
            /// from it.
            /// </summary>
            public Base(Scene scene)
            {
                m_scene = scene;
            }

            public override string                      ToString()
            {
                return string.Format("[Base] type={0},reference={1},name={2},gfxStyle{3}", eType, reference, name, eGfxStyle);
            }

            /// <summary>
            /// Resets the node for reuse. Timers are deleted from their collection and their
            /// waiting flags are dropped, but only if timers were created. The icons list is
            /// emptied in place rather than replaced.
            /// </summary>
            public virtual void                         Init()
            {
                m_isWaitingResponse = false;
                m_isLogicComponent = false;
                if (m_timers != null)
                {
                    m_watingTimerResponse.Clear();
                    m_timers.DeleteAllTimersWeek();
                    m_timers = null;
                }

                name = "";
                reference = "";
                uiLevel = 0;
                eGfxStyle = EGfxStyle.Icon;
                tags = null;
                withoutCache = false;
                icons.Clear();
                position.Init();
                scaleFactor = 1.0f;
                viewMode = EComponentGuiViewMode.Classic;
                hideIcon = "";
                hideIconValue = "";
                disableIcon = "";
                disableIconValue = "";
                readOnly = false;
                disableCircle = false;
                isDisable = false;
                isHide = false;
                isTimed = false;
            }

            /// <summary>
            /// Builds a dotted path from the top Base ancestor down to this node. Example:
            /// ancestors "root" then "room" and name "lamp" give "root.room.lamp". The walk stops
            /// at the first parent that is not a Base, and a node without Base parents returns its
            /// bare name.
            /// </summary>
            public string                               GetFullName()
            {
                string                                  kPath = "";
                Base                                    kParent;

                kParent = parent as Base;
                while (kParent != null)
                {
                    // Prepends each ancestor, so after two steps kPath is "root.room." with a
                    // trailing dot, ready for the name.
                    kPath = kParent.name + "." + kPath;
                    kParent = kParent.parent as Base;
                }

                // If every ancestor name is empty, the path is still not empty (for example "."),
                // so the else branch gives ".lamp".
                if (string.IsNullOrEmpty(kPath))
                {
                    kPath = name;
                }
                else
                {
                    kPath += name;
                }
                return kPath;
            }

            /// <summary>
            /// Base has no value, so it never matches; subclasses with a value override this.
            /// </summary>
            public virtual bool                         HasValueEqualTo(string strCompare)
            {
                return false;
            }

            /// <summary>
            /// Base only re-applies its own hide and disable rules; subclasses override this to
            /// store the frame's value.
            /// </summary>
            public virtual void                         SetValue(IFrame frame)
            {
                compute_gui_behaviour(this);
            }

            /// <summary>
            /// Handles the "timer_get" and "timer_set" replies for the timer whose id is
            /// parameterID: it applies enable and events, recomputes isTimed, clears that timer's
            /// waiting flag and raises onTimerChangeCallback with EChanger.Eve. It returns false
            /// for any other command type so that overrides can try their own commands.
            /// </summary>
            public virtual bool                         SetValue(IEdenLogicParser sender, IEdenLogicFrame source, 
                                                            string senderCommand, 
                                                            uint parameterID, int mid, 
                                                            string strCommandType, 
                                                            Dictionary<string, object> jsonArgs)
            {
                bool                                    bFound = true;
                uint                                    tid;
                SceneWeekTimer                          timer;
                int                                     i, intValue;

                if (strCommandType == "timer_get" ||
                    strCommandType == "timer_set")
                {
                    // Lazy creation, as in GetTimers, so a reply can arrive before anyone has
                    // asked for the timers.
                    if (m_timers == null)
                    {
                        if (uint.TryParse(reference, out tid))
                        {
                            m_timers = new SceneWeekTimerCollection(this.scene.timers);
                            m_timers.SetParameterID(tid);

                            uint[] kTid = m_timers.GetAllTimersWeekIDs();
                            for (i = 0; i < kTid.Length; i++)
                            {
                                m_watingTimerResponse.Add(kTid[i], false);
                            }
                        }
                    }

                    timer = m_timers.GetTimerWeekByID(parameterID);
                    if (timer != null)
                    {
                        if (jsonArgs.ContainsKey("enable"))
                        {
                            // "enable" is read as an integer, and any value above zero turns the
                            // timer on; "0" or a negative value turns it off. A value that does
                            // not parse leaves the timer unchanged.
                            if (int.TryParse(syvelinJson.GetValueAsString(jsonArgs["enable"]), out intValue))
                            {
                                timer.enable = intValue > 0 ? true : false;
                            }

                            if (jsonArgs.ContainsKey("events"))
                            {
                                timer.BuildEventsFromJson(syvelinJson.GetArray(jsonArgs["events"]));
                            }
                        }
                    }

                    // isTimed turns true as soon as any week timer of this parameter has at least
                    // one event.
                    isTimed = false;
                    for (i = 0; i < m_timers.timerWeekCount; i++)
                    {
                        if (m_timers.GetTimerWeekByIndex(i).EventsCount > 0)
                        {
                            isTimed = true;
                            break;
                        }
                    }

                    // A reply for an unknown timer id still updates isTimed but raises no
                    // callback.
                    if (timer != null)
                    {
                        // timer on a parameter
                        if (m_watingTimerResponse.ContainsKey(timer.tid))
                        {
                            // The reply ends the wait that SetTimer started.
                            m_watingTimerResponse[timer.tid] = false;
                        }

                        if (m_onTimerChangeCallback != null)
                        {
                            m_onTimerChangeCallback(this, timer, EChanger.Eve);
                        }
                    }
                }
                else
                {
                    bFound = false;
                }

                return bFound;
            }

            /// <summary>
            /// Marks the timer as waiting for a reply and raises onTimerChangeCallback with
            /// EChanger.Model. The flag is cleared later by the timer branch of SetValue.
            /// </summary>
            public void                                 SetTimer(SceneWeekTimer timer)
            {
                if (m_watingTimerResponse.ContainsKey(timer.tid))
                {
                    m_watingTimerResponse[timer.tid] = true;
                }

                if (m_onTimerChangeCallback != null)
                {
                    m_onTimerChangeCallback(this, timer, EChanger.Model);
                }
            }

            /// <summary>
            /// Base returns null; only overrides produce real copies.
            /// </summary>
            public virtual Base                         Clone()
            {
                return null;
            }

            /// <summary>
            /// Copies the display and rule fields from node. Icons, position and scaleSize are
            /// deep-cloned, while tags and the scene are shared with node. Timers, waiting flags,
            /// isTimed and all callbacks are not copied.
            /// </summary>
            public virtual void                         CopyFrom(Base node)
            {
                accessPassword = node.accessPassword;
                boldText = node.boldText;
                disableCircle = node.disableCircle;
                disableIcon = node.disableIcon;
                disableIconValue = node.disableIconValue;
                eGfxStyle = node.eGfxStyle;
                hideIcon = node.hideIcon;
                hideIconValue = node.hideIconValue;

                // icon
                List<Icon> list = new List<Icon>();
                // Icons are cloned one by one into a new list, so changing a copied icon leaves
                // node untouched.
                foreach (Icon icon in node.icons)
                {
                    list.Add(icon.Clone());
                }
                icons = list;

                isDisable = node.isDisable;
                isHide = node.isHide;
                m_isLogicComponent = node.m_isLogicComponent;
                // The copy belongs to the same scene as node, not to the scene given to its
                // constructor.
                m_scene = node.m_scene;
                name = node.name;
                position = node.position.Clone();
                readOnly = node.readOnly;
                reference = node.reference;
                scaleFactor = node.scaleFactor;
                scaleSize = node.scaleSize.Clone();
                // The array reference is assigned, so both nodes point at the same tags array.
                tags = node.tags;
                uiLevel = node.uiLevel;
                usertitle = node.usertitle;
                viewMode = node.viewMode;
                withoutCache = node.withoutCache;
            }

            public virtual string                       ValueToString()
            {
                return "";
            }

            /// <summary>
            /// Compares the sender's value with compareValue when the sender is a Switch, InfoColor
            /// or InfoText, and returns true when it made the comparison. For any other type it
            /// returns false, and callers then leave their state unchanged.
            /// </summary>
            private static bool                         try_compare_sender_value(Base sender, string compareValue, out bool isEqual)
            {
                Switch                                  kSwitch;
                InfoColor                               kInfoColor;
                InfoText                                kInfoText;

                kSwitch = sender as Switch;
                kInfoColor = sender as InfoColor;
                kInfoText = sender as InfoText;

                if (kSwitch != null)
                {
                    isEqual = SceneMath.SimpleLogic(SceneMath.EOperands.Equal, kSwitch.value, compareValue);
                    return true;
                }
                if (kInfoColor != null)
                {
                    isEqual = SceneMath.SimpleLogic(SceneMath.EOperands.Equal, kInfoColor.value, compareValue);
                    return true;
                }
                if (kInfoText != null)
                {
                    isEqual = SceneMath.SimpleLogic(SceneMath.EOperands.Equal, kInfoText.value, compareValue);
                    return true;
                }

                // An out parameter needs a value on every path, even when no comparison took
                // place.
                isEqual = false;
                return false;
            }

            /// <summary>
            /// Updates isHide and isDisable from a sender's value. For another component, it
            /// compares the sender's value with hideIconValue or disableIconValue when the sender's
            /// reference is hideIcon or disableIcon. For the node itself, "always" and "never"
            /// force the state; otherwise the same comparison is made. onGuiBehaviourChangeCallback
            /// is then raised if bDispatchEvent is set.
            /// </summary>
            private void                                compute_gui_behaviour(Base sender, bool bDispatchEvent = true)
            {
                bool                                    bEqual;

                // Nothing is evaluated and no event is raised while hideIcon is empty, and that
                // includes the disable rule.
                if (!string.IsNullOrEmpty(hideIcon))
                {
                    // A different reference means a linked component reported, as set up through
                    // SetLinkWith.
                    if (sender.reference != reference)
                    {
                        if (sender.reference == hideIcon)
                        {
                            if (try_compare_sender_value(sender, hideIconValue, out bEqual))
                            {
                                isHide = bEqual;
                            }
                        }

                        // Hide and disable are checked independently, so one sender can drive both
                        // when the two references name it.
                        if (sender.reference == disableIcon)
                        {
                            if (try_compare_sender_value(sender, disableIconValue, out bEqual))
                            {
                                isDisable = bEqual;
                            }
                        }
                    }
                    else
                    {
                        // ToLower makes the keywords case-insensitive, so "Always" also hides the
                        // node.
                        switch (hideIcon.ToLower())
                        {
                            case "always":
                                isHide = true;
                                break;
                            case "never":
                                isHide = false;
                                break;
                            // Any other text is taken as a reference, which only matches here when
                            // hideIcon names this node's own reference.
                            default:
                                if (sender.reference == hideIcon)
                                {
                                    if (try_compare_sender_value(sender, hideIconValue, out bEqual))
                                    {
                                        isHide = bEqual;
                                    }
                                }
                                break;
                        }

                        switch (disableIcon.ToLower())
                        {
                            case "always":
                                isDisable = true;
                                break;
                            case "never":
                                isDisable = false;
                                break;
                            default:
                                if (sender.reference == disableIcon)
                                {
                                    if (try_compare_sender_value(sender, disableIconValue, out bEqual))
                                    {
                                        isDisable = bEqual;
                                    }
                                }
                                break;
                        }
                    }

                    // The callback is raised after every evaluation, even when neither flag
                    // changed.
                    if (bDispatchEvent)
                    {
                        if (m_onGuiBehaviourChangeCallback != null)
                        {
                            m_onGuiBehaviourChangeCallback(this);
                        }
                    }
                }
            }

            #endregion

        }


        #endregion

        #region public class Scene

        public partial class Scene : Base
        {
            #region methods

            public override EType                       eType     
            {
                get { return EType.Scene; }
            }

            /// <summary>
            /// Plain wrapper around the _colorPresets field with no checks.
            /// </summary>
            public List<ColorPreset>                    colorPresets
            {
                get
                {
                    return _colorPresets;
                }
                set
                {
                    _colorPresets = value;
                }
            }

            /// <summary>
            /// Returns source unchanged.
            /// </summary>
            public string                               GetNameByDictionary(string source)
            {
                string                                  name = source;

                return name;
            }

            /// <summary>
            /// Picks one component for a reference, since several components can share one. It
            /// prefers the first entry that has icons, otherwise it returns the last entry whose
            /// reference matches, or null. Example: [A, B, C] where only C has icons gives C; [A,
            /// B] with no icons gives B.
            /// </summary>
            public Base                                  GetComponentByReference(string reference)
            {
                Base                                    source;
                Base                                    sourceWithIcons;
                List<Base>                              array;
                int                                     i;

                source = null;
                sourceWithIcons = null;
                if (components.ContainsKey(reference))
                {
                    array = components[reference];
                    // source is overwritten on each match, which is why the fallback is the last
                    // match and not the first.
                    for (i = 0; i < array.Count; i++)
                    {
                        if (array[i].reference == reference)
                        {
                            source = array[i];
                            if (source.icons.Count > 0)
                            {
                                sourceWithIcons = array[i];
                                break;
                            }
                        }
                    }
                }

                return sourceWithIcons != null ? sourceWithIcons : source;
            }

            #endregion
        }

        #endregion

        #region Logic Functions

        /// <summary>
        /// Builds an Icon from a JSON entry with the keys position, color, size, setSize and srcId,
        /// and the optional keys scaleFactor, enableColors and status. It computes the texture
        /// transform and registers the source image in the scene the first time its id appears. Any
        /// failure (a missing key, a bad number, an unknown srcId) is written to the console, and
        /// the partly filled icon is still returned.
        /// </summary>
        private Icon                                parse_icon(Dictionary<string, object> jsonIcon, Base node)
        {
            Icon                                    icon = new Icon();
            Dictionary<string, object>              jsonPosition;
            Dictionary<string, object>              kColor;
            Dictionary<string, object>              kSize;
            Dictionary<string, object>              kCanvasSize;
            SourceImage                             source;

            try
            {
                // The dictionary indexer throws KeyNotFoundException for a missing key; the catch
                // below handles it.
                jsonPosition = syvelinJson.GetNode(jsonIcon["position"]);
                kColor = syvelinJson.GetNode(jsonIcon["color"]);
                kSize = syvelinJson.GetNode(jsonIcon["size"]);
                kCanvasSize = syvelinJson.GetNode(jsonIcon["setSize"]);

                // position
                icon.position.x = int.Parse(syvelinJson.GetValueAsString(jsonPosition["x"]));
                icon.position.y = int.Parse(syvelinJson.GetValueAsString(jsonPosition["y"]));

                // color
                icon.color.r = byte.Parse(syvelinJson.GetValueAsString(kColor["R"]));
                icon.color.g = byte.Parse(syvelinJson.GetValueAsString(kColor["G"]));
                icon.color.b = byte.Parse(syvelinJson.GetValueAsString(kColor["B"]));
                // Only R, G and B are read from the JSON; alpha is always fully opaque.
                icon.color.a = 255;

                // size
                icon.size.w = int.Parse(syvelinJson.GetValueAsString(kSize["w"]));
                icon.size.h = int.Parse(syvelinJson.GetValueAsString(kSize["h"]));

                // canvas
                icon.canvasSize.w = int.Parse(syvelinJson.GetValueAsString(kCanvasSize["w"]));
                icon.canvasSize.h = int.Parse(syvelinJson.GetValueAsString(kCanvasSize["h"]));

                // factor
                if (jsonIcon.ContainsKey("scaleFactor"))
                {
                    // Invariant culture makes "1.5" parse the same whatever the machine's locale
                    // is.
                    icon.scaleFactor = float.Parse(syvelinJson.GetValueAsString(jsonIcon["scaleFactor"]), 
									System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    icon.scaleFactor = 1.0f;
                }

                // colors
                if (jsonIcon.ContainsKey("enableColors"))
                {
                    // bool.Parse accepts "true" or "false" in any case; anything else throws and
                    // goes to the catch.
                    icon.enableColors = bool.Parse(syvelinJson.GetValueAsString(jsonIcon["enableColors"]));
                }
                else
                {
                    icon.enableColors = false;
                }

                // status
                if (jsonIcon.ContainsKey("status"))
                {
                    // An empty status keeps the default 0 instead of failing int.Parse.
                    if (!string.IsNullOrEmpty(syvelinJson.GetValueAsString(jsonIcon["status"])))
                    {
                        icon.status = int.Parse(syvelinJson.GetValueAsString(jsonIcon["status"]));
                    }
                }

                icon.srcId = syvelinJson.GetValueAsString(jsonIcon["srcId"]);
                // Runs before the srcId lookup, so an icon with an unknown source still has a
                // valid transform when the error is caught.
                Icon.ComputeTextureTransform(icon);

                // Each source image is added to m_scene.images once, keyed by its own id, which is
                // what load_images_from_db checks before loading bytes.
                if (m_mapIconsPans.ContainsKey(icon.srcId) == true)
                {
                    source = m_mapIconsPans[icon.srcId] as SourceImage;
                    // A source with an empty id is never registered, so its bytes are never
                    // loaded.
                    if (!string.IsNullOrEmpty(source.id))
                    {
                        if (!m_scene.images.ContainsKey(source.id))
                        {
                            scene_add_reference_image(node, source.id, source);
                        }
                    }
                }
                else
                {
                    // Caught by the handler below, so it only produces a console message.
                    throw new syvelinException(EError.Failed, "No " + icon.srcId + " found in m_mapIconsPans");
                }
            }
            catch (Exception e)
            {
                // The icon is still returned, with whatever fields were set before the failure.
                Console.WriteLine(e);
            }
            return icon;
        }

        /// <summary>
        /// Drops everything up to and including the first "..", keeping the slash that follows it.
        /// Example: "../img/a.png" gives "/img/a.png" and "x/../b.png" gives "/b.png". A string
        /// without "../", or null or empty input, comes back unchanged.
        /// </summary>
        string                                      parse_resource_id(string resource)
        {
            string                                  dec;
            int                                     n;

            dec = resource;
            try
            {
                if (!string.IsNullOrEmpty(resource))
                {
                    n = resource.IndexOf("../");
                    if (n > -1)
                    {
                        // n + 2 skips the two dots only, so the result starts at the slash.
                        dec = resource.Substring(n + 2);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return dec;
        }

        /// <summary>
        /// Loads an image's bytes, and the bytes for its selected variant when it has a path, from
        /// the database at m_dbPath. It does this only if parse_icon has registered the image id in
        /// the scene. A failure is printed and rethrown as syvelinException.
        /// </summary>
        private void                                load_images_from_db(SourceImage image)
        {
            string                                  path = "";

            try
            {
                if (m_scene.images.ContainsKey(image.id))
                {
                    // path is updated before each load, so the error message names the file that
                    // failed, for example pathSelected when only the second load throws.
                    path = image.path;
                    image.data = syvelin.Storage.Data.Eden.LoadImage(m_dbPath, path, false);
                    if (!string.IsNullOrEmpty(image.pathSelected))
                    {
                        path = image.pathSelected;
                        image.dataSelected = syvelin.Storage.Data.Eden.LoadImage(m_dbPath, path, false);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw new syvelinException(EError.Failed, "Can not load resource " + path);
            }
        }

        /// <summary>
        /// Appends the item to the scene's list for its reference; several items can share one
        /// reference, which GetComponentByReference then chooses between. The same item is also
        /// indexed under each of its tags and, if it is a logic component, in logicComponents.
        /// </summary>
        private void                                scene_update_component_reference(string reference, Base item)
        {
            List<Base>                              list;

            if (m_scene.components.ContainsKey(reference))
            {
                list = m_scene.components[reference];
                list.Add(item);
            }
            else
            {
                list = new List<Base>();
                list.Add(item);

                m_scene.components.Add(reference, list);
            }

            // A tag that appears twice in the array adds the item twice to that tag's list.
            if (item.tags != null)
            {
                for (int n = 0; n < item.tags.Length; n++)
                {
                    scene_update_component_tags_reference(item.tags[n], item);
                }
            }

            // Logic components are kept in a second map as well, under the same reference.
            if(item.isLogicComponent == true)
            {
                scene_update_logic_component_reference(reference, item);
            }
        }

        /// <summary>
        /// Same grouping as for components: appends to the existing list, or creates a one-item
        /// list for a new reference.
        /// </summary>
        private void                                scene_update_logic_component_reference(string reference, Base item)
        {
            List<Base>                              list;

            if (m_scene.logicComponents.ContainsKey(reference))
            {
                list = m_scene.logicComponents[reference];
                list.Add(item);
            }
            else
            {
                list = new List<Base>();
                list.Add(item);

                m_scene.logicComponents.Add(reference, list);
            }
        }

        /// <summary>
        /// Groups components by tag; the reference parameter here carries the tag text.
        /// </summary>
        private void                                scene_update_component_tags_reference(string reference, Base item)
        {
            List<Base>                              list;

            if (m_scene.componentsTags.ContainsKey(reference))
            {
                list = m_scene.componentsTags[reference];
                list.Add(item);
            }
            else
            {
                list = new List<Base>();
                list.Add(item);

                m_scene.componentsTags.Add(reference, list);
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate id, so callers check m_scene.images first, as
        /// parse_icon does.
        /// </summary>
        private void                                scene_add_reference_image(Base node, string id, SourceImage image)
        {
            m_scene.images.Add(id, image);
        }

        /// <summary>
        /// Releases the JSON and lookup data used while building the scene once the scene is built.
        /// m_scene, m_root and m_dbPath are left as they are. Errors are only printed.
        /// </summary>
        private void                                destroy_parse_source_data()
        {
            try
            {
                m_mapIconsPans.Clear();
                m_jsonComponents.Clear();
                // The JSON dictionaries are emptied in place before being released, so any other
                // holder of the same object sees it empty too.
                if (m_jsonCurrentUser != null)
                {
                    m_jsonCurrentUser.Clear();
                    m_jsonCurrentUser = null;
                }
                if (m_jsonIconsPans != null)
                {
                    m_jsonIconsPans.Clear();
                    m_jsonIconsPans = null;
                }
                if (m_jsonRoot != null)
                {
                    m_jsonRoot.Clear();
                    m_jsonRoot = null;
                }
                // Both link maps are emptied but kept, so they can be filled again.
                m_linkedComponents.Clear();
                m_gui_linked_components.Clear();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
        #endregion
    }
}
