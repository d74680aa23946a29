/*
 * Two cooperating pieces handle JSON-like text for the events code: JsonBuilder assembles a tree
 * of JsonObject nodes through chained calls, and JsonParser reads characters from a JsonTextReader
 * into such a tree by recursive descent. The builder keeps a single cursor, current, which Start,
 * SetKey and ClearKey move into a new child and EndObject moves back through current.aye, so
 * opening and closing calls must be paired before Build. The parser keeps its reader in a field
 * that every Parse method shares, and each method leaves that reader just past the element it
 * handled, so the next method starts at the right character.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Events
{

    /// <summary>
    /// Every Add overload returns the builder itself so calls can be chained, and each value type
    /// comes in three forms: keyed, indexed, and with neither a key nor an index, all passed on to
    /// current.A.
    /// </summary>
    public class JsonBuilder {
        /// <summary>
        /// Cursor into the tree; it starts at a fresh root object and is replaced by Start, SetKey,
        /// ClearKey and EndObject, so all Add calls go to whichever object was opened last.
        /// </summary>
        public JsonObject current = new JsonObject();

        public JsonBuilder() {
        }

        /// <summary>
        /// Calls A on current rather than on the root, so if some Start, SetKey or ClearKey has no
        /// matching EndObject the result comes from the inner object that is still open.
        /// </summary>
        public String Build() {
            return current.A();
        }

        public JsonBuilder Add(String key, String value) {
            current.A(key, new JsonString(value));
            return this;
        }

        public JsonBuilder Add(int index, String value)
        {
            current.A(index, new JsonString(value));
            return this;
        }

        public JsonBuilder Add(String value) {
            current.A(new JsonString(value));
            return this;
        }

        public JsonBuilder Add(String key, float value)
        {
            current.A(key, new JsonNumber(value));
            return this;
        }

        public JsonBuilder Add(int index, float value)
        {
            current.A(index, new JsonNumber(value));
            return this;
        }

        public JsonBuilder Add(float value)
        {
            current.A(new JsonNumber(value));
            return this;
        }

        public JsonBuilder Add(String key, bool value) {
            current.A(key, new JsonBool(value));
            return this;
        }

		public JsonBuilder Add(int index, bool value)
		{
			current.A(index, new JsonBool(value));
			return this;
		}

		public JsonBuilder Add(bool value)
		{
			current.A(new JsonBool(value));
			return this;
		}

        /// <summary>
        /// Vector and similar types become a JsonArray of JsonNumber components in field order; a
        /// Vector2 of (1, 2) gives two numbers, 1 then 2.
        /// </summary>
        public JsonBuilder Add(String key, Vector2 value) {
            List<IDescribable> items = new List<IDescribable>();
            items.Add(new JsonNumber(value.x));
            items.Add(new JsonNumber(value.y));
            current.A(key, new JsonArray(items));
            return this;
        }

        public JsonBuilder Add(int index, Vector2 value)
        {
            List<IDescribable> items = new List<IDescribable>();
            items.Add(new JsonNumber(value.x));
            items.Add(new JsonNumber(value.y));
            current.A(index, new JsonArray(items));
            return this;
        }

        public JsonBuilder Add(Vector2 value)
        {
            List<IDescribable> items = new List<IDescribable>();
            items.Add(new JsonNumber(value.x));
            items.Add(new JsonNumber(value.y));
            current.A(new JsonArray(items));
            return this;
        }


        public JsonBuilder Add(String key, Vector3 value) {
            List<IDescribable> items = new List<IDescribable>();
            items.Add(new JsonNumber(value.x));
            items.Add(new JsonNumber(value.y));
            items.Add(new JsonNumber(value.z));
            current.A(key, new JsonArray(items));
            return this;
        }

        public JsonBuilder Add(int index, Vector3 value)
        {
            List<IDescribable> items = new List<IDescribable>();
            items.Add(new JsonNumber(value.x));
            items.Add(new JsonNumber(value.y));
            items.Add(new JsonNumber(value.z));
            current.A(index, new JsonArray(items));
            return this;
        }

        public JsonBuilder Add(Vector3 value)
        {
            List<IDescribable> items = new List<IDescribable>();
            items.Add(new JsonNumber(value.x));
            items.Add(new JsonNumber(value.y));
            items.Add(new JsonNumber(value.z));
            current.A(new JsonArray(items));
            return this;
        }

        public JsonBuilder Add(String key, Vector4 value) {
            List<IDescribable> items = new List<IDescribable>();
            items.Add(new JsonNumber(value.x));
            items.Add(new JsonNumber(value.y));
            items.Add(new JsonNumber(value.z));
            items.Add(new JsonNumber(value.w));
            current.A(key, new JsonArray(items));
            return this;
        }

        public JsonBuilder Add(int index, Vector4 value)
        {
            List<IDescribable> items = new List<IDescribable>();
            items.Add(new JsonNumber(value.x));
            items.Add(new JsonNumber(value.y));
            items.Add(new JsonNumber(value.z));
            items.Add(new JsonNumber(value.w));
            current.A(index, new JsonArray(items));
            return this;
        }

        public JsonBuilder Add(Vector4 value)
        {
            List<IDescribable> items = new List<IDescribable>();
            items.Add(new JsonNumber(value.x));
            items.Add(new JsonNumber(value.y));
            items.Add(new JsonNumber(value.z));
            items.Add(new JsonNumber(value.w));
            current.A(new JsonArray(items));
            return this;
        }

        /// <summary>
        /// Quaternion components are written x, y, z, w, which is the same order as the Vector4
        /// overloads.
        /// </summary>
        public JsonBuilder Add(String key, Quaternion value) {
            List<IDescribable> items = new List<IDescribable>();
            items.Add(new JsonNumber(value.x));
            items.Add(new JsonNumber(value.y));
            items.Add(new JsonNumber(value.z));
            items.Add(new JsonNumber(value.w));
            current.A(key, new JsonArray(items));
            return this;
        }

        public JsonBuilder Add(int index, Quaternion value)
        {
            List<IDescribable> items = new List<IDescribable>();
            items.Add(new JsonNumber(value.x));
            items.Add(new JsonNumber(value.y));
            items.Add(new JsonNumber(value.z));
            items.Add(new JsonNumber(value.w));
            current.A(index, new JsonArray(items));
            return this;
        }

        public JsonBuilder Add(Quaternion value)
        {
            List<IDescribable> items = new List<IDescribable>();
            items.Add(new JsonNumber(value.x));
            items.Add(new JsonNumber(value.y));
            items.Add(new JsonNumber(value.z));
            items.Add(new JsonNumber(value.w));
            current.A(new JsonArray(items));
            return this;
        }

        /// <summary>
        /// Colour channels are written in r, g, b, a order, so opaque red gives the four numbers 1,
        /// 0, 0, 1.
        /// </summary>
        public JsonBuilder Add(String key, Color value) {
            List<IDescribable> items = new List<IDescribable>();
            items.Add(new JsonNumber(value.r));
            items.Add(new JsonNumber(value.g));
            items.Add(new JsonNumber(value.b));
            items.Add(new JsonNumber(value.a));
            current.A(key, new JsonArray(items));
            return this;
        }

        public JsonBuilder Add(int index, Color value)
        {
            List<IDescribable> items = new List<IDescribable>();
            items.Add(new JsonNumber(value.r));
            items.Add(new JsonNumber(value.g));
            items.Add(new JsonNumber(value.b));
            items.Add(new JsonNumber(value.a));
            current.A(index, new JsonArray(items));
            return this;
        }

        public JsonBuilder Add(Color value)
        {
            List<IDescribable> items = new List<IDescribable>();
            items.Add(new JsonNumber(value.r));
            items.Add(new JsonNumber(value.g));
            items.Add(new JsonNumber(value.b));
            items.Add(new JsonNumber(value.a));
            current.A(new JsonArray(items));
            return this;
        }

        /// <summary>
        /// A Rect is stored as x, y, width, height rather than as two corners; a Rect at (10, 20)
        /// of size 30 by 40 gives 10, 20, 30, 40.
        /// </summary>
        public JsonBuilder Add(String key, Rect value) {
            List<IDescribable> items = new List<IDescribable>();
            items.Add(new JsonNumber(value.x));
            items.Add(new JsonNumber(value.y));
            items.Add(new JsonNumber(value.width));
            items.Add(new JsonNumber(value.height));
            current.A(key, new JsonArray(items));
            return this;
        }

        public JsonBuilder Add(int index, Rect value)
        {
            List<IDescribable> items = new List<IDescribable>();
            items.Add(new JsonNumber(value.x));
            items.Add(new JsonNumber(value.y));
            items.Add(new JsonNumber(value.width));
            items.Add(new JsonNumber(value.height));
            current.A(index, new JsonArray(items));
            return this;
        }

        public JsonBuilder Add(Rect value)
        {
            List<IDescribable> items = new List<IDescribable>();
            items.Add(new JsonNumber(value.x));
            items.Add(new JsonNumber(value.y));
            items.Add(new JsonNumber(value.width));
            items.Add(new JsonNumber(value.height));
            current.A(new JsonArray(items));
            return this;
        }

        /// <summary>
        /// Unlike Start, this child is not attached to current when it is created; ayf is set and
        /// the key is kept in ayG, and the attaching is left to EndObject, which passes current.B()
        /// to the parent under that key.
        /// </summary>
        public JsonBuilder SetKey(String key) {
            JsonObject child = new JsonObject(current);
            child.ayf = true;
            child.ayG = key;
            current = child;
            return this;
        }

        /// <summary>
        /// Same as SetKey but with ayG left null, so EndObject attaches the child to the parent
        /// without a key.
        /// </summary>
        public JsonBuilder ClearKey()
        {
            JsonObject child = new JsonObject(current);
            child.ayf = true;
            child.ayG = null;
            current = child;
            return this;
        }

        /// <summary>
        /// The child is attached to current at once, wrapped in JsonNestedObject, and then becomes
        /// the cursor; ayf stays unset here, so EndObject only steps back for it and attaches
        /// nothing a second time.
        /// </summary>
        public JsonBuilder Start(String tag)
        {
            JsonObject child = new JsonObject(current);
            current.A(tag, new JsonNestedObject(child));
            current = child;
            return this;
        }

        public JsonBuilder Start(int idx)
        {
            JsonObject child = new JsonObject(current);
            current.A(idx, new JsonNestedObject(child));
            current = child;
            return this;
        }

        public JsonBuilder Start()
        {
            JsonObject child = new JsonObject(current);
			current.A(new JsonNestedObject(child));
			current = child;
			return this;
        }

        /// <summary>
        /// Has no effect when current.aye is null, so extra EndObject calls at the root are ignored
        /// instead of failing.
        /// </summary>
        public JsonBuilder EndObject() {
            if (current.aye != null) {
                // Only children made by SetKey or ClearKey have ayf set; a non-null ayG picks the
                // keyed call and a null one the unkeyed call, while children made by Start skip
                // both branches.
                if (current.ayf && current.ayG != null) {
                    current.aye.A(current.ayG, current.B());
                }
                else{
                    if(current.ayf){
                        current.aye.A(current.B());
                    }
                }
                current = current.aye;
            }

            return this;
        }
    
	}

    /// <summary>
    /// Not reentrant: the reader field is overwritten by every Parse call and read by every private
    /// method, so one instance must not parse two sources at once.
    /// </summary>
    public class JsonParser {

        private JsonTextReader reader;
        #region Public Methods and Operators

        public JsonParser() {

        }
        /// <summary>
        /// Gives null when reader.A() yields -1 straight away, so empty input returns null rather
        /// than an empty object.
        /// </summary>
        public JsonObject Parse(JsonTextReader source) {
            reader = source;
            if (reader.A() == -1) {
                return null;
            }

            return ParseObject();
        }

        #endregion

        #region Methods

        /// <summary>
        /// A missing opening '{' logs an error and returns null, and a null key from ParseKey
        /// abandons the whole object, also returning null; a caller nested inside an array or
        /// object then receives that null.
        /// </summary>
        private JsonObject ParseObject() {
            JsonObject result = new JsonObject();
            SkipWhitespace();
            if (reader.A() != '{') {
                UnityEngine.Debug.LogError("malformed json: no starting '{'");
                return null;
            }
            reader.a();
            SkipWhitespace();
            // Loops over members until '}' is seen; a comma before the next key is passed over,
            // and the check just below lets a trailing comma such as {"a":1,} end the object
            // cleanly.
            while (reader.A() != '}') {
                if (reader.A() == ',') {
                    reader.a();
                    SkipWhitespace();
                }
                if (reader.A() == '}') {
                    break;
                }
                SkipWhitespace();
                String key = ParseKey();
                if (key == null) {
                    return null;
                }
                // Trim removes any whitespace that ParseKey kept at the ends of an unquoted key.
                key = key.Trim();
                SkipWhitespace();
                // ParseKey stops when reader.A() gives ':' and does not call reader.a() for it, so
                // this call is what moves past the colon before the value is read.
                reader.a();
                IDescribable value = ParseValue();
                // ParseValue gives null for a character it does not recognise, and that null is
                // stored under the key as it is.
                result.A(key, value);
                SkipWhitespace();
            }

            // Matches the '}' that ended the loop, so the caller's next read starts after this
            // object.
            reader.a();
            return result;
        }

        /// <summary>
        /// Chooses a parser by the first character after whitespace: quote, digit test or minus,
        /// '[', '{', 't' or 'f', then 'n'; anything else returns null, which ParseArray reports as
        /// an error.
        /// </summary>
        private IDescribable ParseValue() {
            SkipWhitespace();
            char next = (char)reader.A();
            if (next == '"' || next == '\'') {
                return new JsonString(ParseString());
            }

            if (JsonText.a(next) || next == '-') {
                return new JsonNumber(ParseNumber());
            }

            if (next == '[') {
                return new JsonArray(ParseArray());
            }

            if (next == '{') {
                return new JsonNestedObject(ParseObject());
            }

            // Only the first letter is examined, so the text after 't' or 'f' is not checked.
            if (next == 't' || next == 'f') {
                return new JsonBool(ParseBool());
            }

            if (next == 'n') {
                ParseNull();
                return new JsonNull();
            }

            return null;
        }

        /// <summary>
        /// Also stops when reader.A() gives -1, so it cannot loop past the end of input.
        /// </summary>
        private void SkipWhitespace() {
            while (true) {
                int next = reader.A();
                if (next == -1 || !Char.IsWhiteSpace((char)next)) {
                    return;
                }
                reader.a();
            }
        }

        /// <summary>
        /// Builds the key from each reader.a() result until reader.A() shows ':', calling
        /// SkipWhitespace after every character, so whitespace between characters is dropped and
        /// "my key" becomes "mykey".
        /// </summary>
        private String ParseKey() {
            SkipWhitespace();
            String key = string.Empty;
            char next = (char)reader.A();
            bool quoted = next == '\'' || next == '"';
            SkipWhitespace();
            while (next != ':') {
                if (next == '}') {
                    // A '}' before any key text gives an empty string rather than null, so the
                    // caller carries on instead of abandoning the object.
                    if (key == string.Empty) {
                        return string.Empty;
                    }

                    UnityEngine.Debug.LogError("malformed json: read '}' before reading ':'");
                    return null;
                }

                if (reader.A() == -1) {
                    UnityEngine.Debug.LogError("malformed json: input ended before reading ':'");
                    return null;
                }

                key += ((char)reader.a()).ToString();
                SkipWhitespace();
                next = (char)reader.A();
            }

            // Quotes are removed only when the key started with one and ends with one: the raw
            // text "name" with its quotes, six characters, becomes name through Substring(1, 4).
            if (quoted) {
                if (key.EndsWith("'") || key.EndsWith("\"")) {
                    key = key.Substring(1, key.Length - 2);
                }
            }

            return key;
        }

        /// <summary>
        /// Gathers characters up to a comma, '}', ']', whitespace or end of input and hands the
        /// whole text to JsonText.B; for -12.5, followed by a comma, the text passed is -12.5 and
        /// the comma is left for the caller.
        /// </summary>
        private double ParseNumber() {
            String text = string.Empty;
            while (true) {
                int next = reader.A();
                if (next == -1 ||
                    next == ',' ||
                    next == '}' ||
                    next == ']' ||
                    Char.IsWhiteSpace((char)next)) {
                    return JsonText.B(text);
                }

                text += ((char)reader.a()).ToString();
            }
        }

        /// <summary>
        /// Calls reader.a() four times for a value starting with 't' and five for 'f', which are
        /// the lengths of true and false, without checking the letters.
        /// </summary>
        private Boolean ParseBool() {
            char first = (char)reader.A();
            bool value = first == 't';
            for (int i = 0; i < 4; i++) {
                reader.a();
            }

            if (!value) {
                reader.a();
            }

            return value;
        }

        /// <summary>
        /// Four reader.a() calls, the length of null; the letters after 'n' are not checked.
        /// </summary>
        private void ParseNull() {
            for (int i = 0; i < 4; i++) {
                reader.a();
            }
        }

        /// <summary>
        /// The string ends only at the same kind of quote that opened it, so "it's" keeps its
        /// apostrophe; backslashes get no special handling, and end of input logs an error and
        /// returns the text read so far.
        /// </summary>
        private String ParseString() {
            String text = string.Empty;
            bool singleQuoted = (ushort)reader.A() == '\'';
            reader.a();
            while (true) {
                if (reader.A() == -1) {
                    UnityEngine.Debug.LogError("malformed json: input ended inside a string");
                    return text;
                }
                char next = (char)reader.A();
                if ((!singleQuoted && next == '"') ||
                    (singleQuoted && next == '\'')) {
                    reader.a();
                    return text;
                }

                text += ((char)reader.a()).ToString();
            }
        }

        /// <summary>
        /// The first reader.a() moves past '['; commas are skipped wherever they occur, so [] gives
        /// an empty list and [1,,2] gives two items.
        /// </summary>
        private List<IDescribable> ParseArray() {
            List<IDescribable> items = new List<IDescribable>();
            reader.a();
            SkipWhitespace();
            while (true) {
                char next = (char)reader.A();
                if (next == ']') {
                    reader.a();
                    return items;
                }

                if (next == ',') {
                    reader.a();
                    SkipWhitespace();
                    continue;
                }

                IDescribable item = ParseValue();
                // On an unknown character or end of input the items collected so far are returned,
                // after an error is logged, and the caller carries on from wherever the reader
                // stopped.
                if (item == null) {
                    UnityEngine.Debug.LogError("malformed json: unexpected character or end of input in array");
                    return items;
                }
                items.Add(item);
                SkipWhitespace();
            }
        }

        #endregion
    }
}
