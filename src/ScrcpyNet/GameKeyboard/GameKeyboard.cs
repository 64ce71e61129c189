/*
 * Turns a key-mapping JSON file into one node per keyboard key and answers which node a pressed
 * key drives. Init fills the key table and the optional mouse-look node, Update keeps the set of
 * held steering-wheel sides between calls and turns it into a stick position, and UnInit empties
 * everything. Pointer ids come from one static counter shared by every instance, so each parsed
 * node, and each id renewed later, gets the next value.
 */
using System.IO;
using System.Windows.Input;
using Newtonsoft.Json.Linq;

namespace ValdeTec.ScrcpyNet
{
    /// <summary>
    /// Key-mapping profile for game control, loaded from a JSON file in the Scripts folder.
    /// Positions are fractions (0..1) of the phone screen. Mouse buttons come in as F13 (left),
    /// F14 (right), F15 (middle), F16 and F17 (side buttons).
    /// File layout: { "switchKey": "Key_QuoteLeft", "right": 0.5,
    ///   "mouseMoveMap": { "startPos": {x,y} },
    ///   "keyMapNodes": [ { "type": "KMT_CLICK" | "KMT_CLICK_TWICE" | "KMT_CLICK_MULTI" | "KMT_DRAG" |
    ///     "KMT_STEER_WHEEL" | "smallEyes", "key": "Key_A", "pos": {x,y}, "clickNodes": [{ "delay", "pos" }],
    ///     "startPos", "endPos", "startDelay", "dragSpeed",
    ///     "centerPos", "leftKey", "rightKey", "upKey", "downKey", "leftOffset", "rightOffset", "upOffset", "downOffset" } ] }
    /// </summary>
    public class GameKeyboard
    {
        public class Position
        {
            public float x { get; set; }
            public float y { get; set; }
        }

        public class ClickNode
        {
            public int delay { get; set; }
            public Position pos { get; set; } = new Position();
        }

        public enum KeyMapNodeType
        {
            KMT_CLICK = 0,
            KMT_CLICK_TWICE = 1,
            KMT_CLICK_MULTI = 2,
            KMT_DRAG = 3,
            KMT_STEER_WHEEL = 4,
            smallEyes = 5,
            Move = 6,
            MouseMove = 7,
        }

        /// <summary>
        /// Which side of a steering wheel a key drives.
        /// </summary>
        public enum WheelType
        {
            None = 0,
            Left = 1,
            Right = 2,
            Up = 3,
            Down = 4,
        }

        public class KeyMapNode
        {
            public long PointerId { get; set; }
            public KeyMapNodeType KeyMapNodeType { get; set; }
            public Key key { get; set; }
            public Position pos { get; set; } = new Position();
            public List<ClickNode> clickNodes { get; set; }
            public Position startPos { get; set; } = new Position();
            public Position endPos { get; set; } = new Position();
            public int startDelay { get; set; }
            public double dragSpeed { get; set; }
            public WheelType WHEELType { get; set; }
            public Position centerPos { get; set; } = new Position();
            public float upOffset { get; set; }
            public float downOffset { get; set; }
            public float leftOffset { get; set; }
            public float rightOffset { get; set; }
            public float xOffset { get; set; }
            public float yOffset { get; set; }
            public bool IsRepeat { get; set; }
        }

        public struct UpdateResult
        {
            public bool isUpdate;
            public bool isUp;
            public float eventPosX;
            public float eventPosY;
        }

        public Key switchKey = Key.None;
        /// <summary>
        /// Display text for the switch key: "Key_QuoteLeft" is shown as "QuoteLeft"; a name without
        /// the prefix is shown as written.
        /// </summary>
        public string showkey = "";
        public bool isMouseMoveMap;
        /// <summary>
        /// Null unless the file has a mouseMoveMap object.
        /// </summary>
        public KeyMapNode CurrentMouseMoveMap;
        /// <summary>
        /// Cursor positions left of this fraction belong to the wheel side, the rest to mouse-look.
        /// </summary>
        public float Right = 0.5f;

        /// <summary>
        /// One node per key; when two entries use the same key, the later one wins.
        /// </summary>
        private readonly Dictionary<Key, KeyMapNode> keyNodes = new();
        /// <summary>
        /// Sides of the wheel held down now; kept between Update calls and emptied by Init and
        /// UnInit.
        /// </summary>
        private readonly HashSet<WheelType> wheelDown = new();
        /// <summary>
        /// Shared by all instances; the first id handed out is 101.
        /// </summary>
        private static long nextPointerId = 100;

        public void Init(string path)
        {
            keyNodes.Clear();
            wheelDown.Clear();
            // Reading or parsing errors are not caught here, and by this point the old key table
            // is already empty.
            var root = JObject.Parse(File.ReadAllText(path));
            var switchName = (string)root["switchKey"] ?? "";
            switchKey = ToKey(switchName);
            showkey = switchName.StartsWith("Key_") ? switchName.Substring(4) : switchName;
            if (root["right"] != null)
            {
                // Changed only when the file has a right value; otherwise the value from before
                // this call stays.
                Right = (float)root["right"];
            }
            var mouseMap = root["mouseMoveMap"] as JObject;
            isMouseMoveMap = mouseMap != null;
            if (isMouseMoveMap)
            {
                // The mouse-look node uses the fixed id 1000000 instead of the counter, and its
                // pos is the file's startPos.
                CurrentMouseMoveMap = new KeyMapNode
                {
                    PointerId = 1000000,
                    KeyMapNodeType = KeyMapNodeType.smallEyes,
                    pos = ToPos(mouseMap["startPos"])
                };
            }
            // A missing or non-array keyMapNodes gives no nodes, and entries that are not objects
            // are skipped.
            foreach (JObject item in (root["keyMapNodes"] as JArray ?? new JArray()).OfType<JObject>())
            {
                // Types are matched case-sensitively; an unknown or missing type drops the entry,
                // while a numeric text such as "3" parses as the enum value 3, KMT_DRAG.
                if (!Enum.TryParse((string)item["type"], out KeyMapNodeType type))
                {
                    continue;
                }
                if (type == KeyMapNodeType.KMT_STEER_WHEEL)
                {
                    // One wheel is four keys that share a pointer and a centre.
                    var pointerId = NewPointerId();
                    // Each side is added on its own, so a wheel with one missing key still works
                    // with the other three.
                    AddWheel(item, "leftKey", WheelType.Left, pointerId);
                    AddWheel(item, "rightKey", WheelType.Right, pointerId);
                    AddWheel(item, "upKey", WheelType.Up, pointerId);
                    AddWheel(item, "downKey", WheelType.Down, pointerId);
                    continue;
                }
                // The pointer id is drawn even when the key turns out unreadable and the node is
                // dropped below.
                var node = new KeyMapNode
                {
                    PointerId = NewPointerId(),
                    KeyMapNodeType = type,
                    key = ToKey((string)item["key"]),
                    pos = ToPos(item["pos"]),
                    startPos = ToPos(item["startPos"]),
                    endPos = ToPos(item["endPos"]),
                    startDelay = (int?)item["startDelay"] ?? 0,
                    dragSpeed = (double?)item["dragSpeed"] ?? 0,
                    clickNodes = (item["clickNodes"] as JArray)?.OfType<JObject>()
                        .Select(c => new ClickNode { delay = (int?)c["delay"] ?? 0, pos = ToPos(c["pos"]) }).ToList()
                };
                // Entries with no readable key are not stored, so no key press can reach them.
                if (node.key != Key.None)
                {
                    keyNodes[node.key] = node;
                }
            }
        }

        public void UnInit()
        {
            keyNodes.Clear();
            wheelDown.Clear();
            isMouseMoveMap = false;
            CurrentMouseMoveMap = null;
        }

        public KeyMapNode GetGameKeyboardEventFromKey(Key key)
        {
            return keyNodes.TryGetValue(key, out var node) ? node : null;
        }

        /// <summary>
        /// Tracks the wheel keys held and gives the stick position for them. up and left come in
        /// negated, so each offset is simply added to the centre.
        /// </summary>
        public UpdateResult Update(WheelType wheelType, bool isUp, float centerX, float centerY, float up, float down, float left, float right)
        {
            // HashSet.Add gives false for a side already held and Remove gives false for one not
            // held, so key repeats and stray releases come back with isUpdate false.
            bool changed = isUp ? wheelDown.Remove(wheelType) : wheelDown.Add(wheelType);
            var result = new UpdateResult
            {
                isUpdate = changed,
                isUp = wheelDown.Count == 0,
                eventPosX = centerX,
                eventPosY = centerY,
            };
            // Example: centre (0.2, 0.7) with left -0.1 and up -0.1; holding Left and Up gives
            // (0.1, 0.6). Releasing Left gives (0.2, 0.6) with isUp false; releasing Up too
            // empties the set, so isUp is true and the position is the centre. Left and Right held
            // together add both offsets.
            if (wheelDown.Contains(WheelType.Left)) result.eventPosX += left;
            if (wheelDown.Contains(WheelType.Right)) result.eventPosX += right;
            if (wheelDown.Contains(WheelType.Up)) result.eventPosY += up;
            if (wheelDown.Contains(WheelType.Down)) result.eventPosY += down;
            return result;
        }

        /// <summary>
        /// Gives the node a fresh pointer id, so its next press is a new touch on the phone.
        /// </summary>
        public void ChangeHandleKeyMapNodePointerId(KeyMapNode node)
        {
            // The new id is the next counter value, shared with all other nodes.
            node.PointerId = NewPointerId();
        }

        private void AddWheel(JObject item, string keyName, WheelType wheelType, long pointerId)
        {
            var key = ToKey((string)item[keyName]);
            if (key == Key.None)
            {
                return;
            }
            keyNodes[key] = new KeyMapNode
            {
                PointerId = pointerId,
                KeyMapNodeType = KeyMapNodeType.KMT_STEER_WHEEL,
                key = key,
                WHEELType = wheelType,
                centerPos = ToPos(item["centerPos"]),
                leftOffset = (float?)item["leftOffset"] ?? 0,
                rightOffset = (float?)item["rightOffset"] ?? 0,
                upOffset = (float?)item["upOffset"] ?? 0,
                downOffset = (float?)item["downOffset"] ?? 0,
            };
        }

        private static long NewPointerId()
        {
            // Interlocked makes concurrent callers get distinct ids.
            return Interlocked.Increment(ref nextPointerId);
        }

        private static Position ToPos(JToken token)
        {
            // A missing token gives (0, 0), and a missing x or y alone becomes 0.
            return token == null ? new Position() : new Position { x = (float?)token["x"] ?? 0, y = (float?)token["y"] ?? 0 };
        }

        private static Key ToKey(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return Key.None;
            }
            switch (name)
            {
                // Mouse button names are checked before the prefix is removed, and map to F13 to
                // F17 as the class comment lists.
                case "LeftButton": return Key.F13;
                case "RightButton": return Key.F14;
                case "MidButton":
                case "MiddleButton": return Key.F15;
                case "BackButton":
                case "XButton1": return Key.F16;
                case "ForwardButton":
                case "XButton2": return Key.F17;
            }
            if (name.StartsWith("Key_"))
            {
                name = name.Substring(4);
            }
            // A lone digit becomes "D5" style: without this, "5" would parse as the numeric enum
            // value 5 rather than the digit key.
            if (name.Length == 1 && char.IsDigit(name[0]))
            {
                name = "D" + name;
            }
            switch (name)
            {
                case "Shift": return Key.LeftShift;
                case "Control": return Key.LeftCtrl;
                case "Alt": return Key.LeftAlt;
                case "QuoteLeft": return Key.OemTilde;
                case "Return": return Key.Enter;
            }
            // Case is ignored here, so "a" gives Key.A; any name Key does not know gives Key.None,
            // which drops the node.
            return Enum.TryParse(name, true, out Key key) ? key : Key.None;
        }
    }
}
