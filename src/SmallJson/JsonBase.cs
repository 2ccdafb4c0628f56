using System.Text;
using System.Linq;
using System;
using System.IO;

namespace SmallJson {
    /// <summary>
    /// Base class for a Json object/array/value
    /// </summary>
    public abstract class JsonBase {
        #region printing

        /// <summary>
        /// separator characters that end an unquoted literal
        /// </summary>
        private const string Seps = ":,{}[]";

        /// <summary>
        /// Print the object in the proper format
        /// </summary>
        /// <param name="indent">true to print on different lines</param>
        /// <param name="level">level of indentation</param>
        /// <returns>string representation of the object</returns>
        public abstract string Print(bool indent, int level);

        /// <summary>
        /// Protected constructor
        /// </summary>
        protected JsonBase() {

        }

        /// <summary>
        /// Characters to escape on a string
        /// </summary>
        private static readonly char[] indents = new char[] {
            '\"', '\n', '\t', '\\'
        };

        /// <summary>
        /// Escape a string for writing out again
        /// </summary>
        /// <param name="value">string to escape</param>
        /// <returns>escaped string</returns>
        protected static string EscapeLiteral(string value) {
            // Returns the input unchanged when it has none of the four escaped characters. Other
            // control characters are never escaped.
            if (value.IndexOfAny(indents) == -1) {
                return value;
            }
            // Backslashes must be doubled first. Otherwise the backslashes added for quotes,
            // newlines and tabs would be doubled too, and a tab would come out as three characters
            // instead of two.
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"").
                Replace("\n", "\\n").Replace("\t", "\\t");
        }

        /// <summary>
        /// Convert a literal to a string
        /// </summary>
        /// <param name="value">string being written</param>
        /// <param name="result">string builder</param>
        protected static void PrintLiteral(string value, StringBuilder result) {
            result.Append('\"');
            result.Append(EscapeLiteral(value));
            result.Append('\"');
        }

        /// <summary>
        /// Convert a literal to an indented string
        /// </summary>
        /// <param name="value">string being written</param>
        /// <param name="level">indentation level</param>
        /// <param name="result">string builder</param>
        protected static void PrintIndentLiteral(string value, int level, StringBuilder result) {
            // Indentation is two spaces per level, so level 3 gives 6 spaces.
            result.Append(' ', level * 2);
            result.Append('\"');
            result.Append(EscapeLiteral(value));
            result.Append('\"');
        }

        /// <summary>
        /// Convert the value to an indent string
        /// </summary>
        /// <param name="value">string being added</param>
        /// <param name="level">indentation level</param>
        /// <param name="result">string builder</param>
        protected static void PrintIndent(string value, int level, StringBuilder result) {
            result.Append(' ', level * 2);
            result.Append(value);
        }

        /// <summary>
        /// Convert the value to an indented line
        /// </summary>
        /// <param name="value">string being added</param>
        /// <param name="level">indentation level</param>
        /// <param name="result">string builder</param>
        protected static void PrintIndentLine(string value, int level, StringBuilder result) {
            result.Append(' ', level * 2);
            result.AppendLine(value);
        }

        /// <summary>
        /// Print this object to a string with no indentation
        /// </summary>
        /// <returns>string representation of the object</returns>
        public string Print() {
            // Level -1 is only passed here with indenting off. Encode starts at level 0.
            return Print(false, -1);
        }

        #endregion

        #region decoding

        /// <summary>
        /// When reading, moves to the next non-whitespace character
        /// of the stream
        /// </summary>
        /// <param name="stream">stream to read from</param>
        private static void MoveToNextToken(TextReader stream) {
            // Peeks before reading, so the first non-whitespace character stays in the stream for
            // the caller. At end of stream it returns with nothing left to skip.
            for (int b = stream.Peek();
                b != -1;
                b = stream.Peek()) {
                if (!char.IsWhiteSpace((char)b)) {
                    return;
                }
                stream.Read();
            }
        }

        /// <summary>
        /// Read a string from the stream
        /// </summary>
        /// <param name="state">state to use</param>
        /// <param name="stream">stream to read from</param>
        /// <returns>literal string that was read in</returns>
        private static string ReadString(TextReader stream, State state) {
            // The opening quote was already consumed by ReadNextToken. The builder is shared
            // through the state, so its text must be copied out by ToString before the next call
            // clears it.
            StringBuilder builder = state.GetScratchBuilder();
            
            for (int b = stream.Peek();
                b != -1;
                b = stream.Peek()) {
                char ch = (char)b;
                // The closing quote is consumed and not kept. If the stream ends first, the text
                // read so far is returned without error.
                if (ch == '\"') {
                    stream.Read();
                    break;
                }
                // After a backslash the next character is kept as is, except n, t, r and u. So a
                // backslash before a quote gives a quote, and a doubled backslash gives one
                // backslash. Other escapes keep only the bare letter.
                if (ch == '\\') {
                    stream.Read();
                    ch = (char)stream.Peek();
                    if (ch == 'n') {
                        ch = '\n';
                    }
                    else if (ch == 't') {
                        ch = '\t';
                    }
                    else if (ch == 'r') {
                        ch = '\r';
                    }
                    else if (ch == 'u') {
                        stream.Read();
                        char[] hex = new char[4];
                        stream.ReadBlock(hex, 0, 3);
                        hex[3] = (char)stream.Peek();
                        ch = (char)Convert.ToInt32(new string(hex), 16);
                    }
                }
                builder.Append(ch);
                stream.Read();
            }
            return builder.ToString();
        }

        /// <summary>
        /// Read in a literal from the stream
        /// </summary>
        /// <param name="state">state to use</param>
        /// <param name="stream">stream to read form</param>
        /// <returns>literal string that was read</returns>
        private static string ReadLiteral(TextReader stream, State state) {
            // Unquoted values such as numbers, true, false and null are kept as raw text; nothing
            // is converted here.
            StringBuilder builder = new StringBuilder();
            for (int b = stream.Peek();
                b != -1;
                b = stream.Peek()) {
                char ch = (char)b;
                // Stops before a separator or whitespace without consuming it, so the next token
                // read still sees it.
                if (Seps.IndexOf(ch) != -1 || char.IsWhiteSpace(ch)) {
                    break;
                }
                builder.Append(ch);
                stream.Read();
            }
            return builder.ToString();
        }

        /// <summary>
        /// Read the next token from a stream
        /// </summary>
        /// <param name="stream">TextReader to read from</param>
        /// <param name="state">reading state</param>
        /// <returns>the next token, an EOF token at end of stream</returns>
        private static Token ReadNextToken(TextReader stream, State state) {
            // Every structural character is consumed here. A quote starts a quoted string;
            // anything else starts an unquoted literal.
            MoveToNextToken(stream);

            if (stream.Peek() == -1) {
                return new Token(TokenType.EOF, null);
            }

            char token = (char)stream.Peek();
            if (token == '{') {
                stream.Read();
                return new Token(TokenType.StartBlock, null);
            }
            else if (token == '}') {
                stream.Read();
                return new Token(TokenType.EndBlock, null);
            }
            else if (token == '[') {
                stream.Read();
                return new Token(TokenType.StartArray, null);
            }
            else if (token == ']') {
                stream.Read();
                return new Token(TokenType.EndArray, null);
            }
            else if (token == ':') {
                stream.Read();
                return new Token(TokenType.Colon, null);
            }
            else if (token == ',') {
                stream.Read();
                return new Token(TokenType.Comma, null);
            }
            else if (token == '\"') {
                stream.Read();
                return new Token(TokenType.Literal, ReadString(stream, state));
            }
            // Separators and whitespace are handled above, so this literal always holds at least
            // one character and the stream always advances.
            return new Token(TokenType.Literal, ReadLiteral(stream, state));
        }

        /// <summary>
        /// A token
        /// </summary>
        private struct Token {
            #region fields

            /// <summary>
            /// token type
            /// </summary>
            public TokenType type;

            /// <summary>
            /// value of the token
            /// </summary>
            public string value;

            #endregion

            /// <summary>
            /// Create a new token
            /// </summary>
            /// <param name="type">token type</param>
            /// <param name="value">token value</param>
            public Token(TokenType type, string value) {
                this.type = type;
                this.value = value;
            }
        }

        /// <summary>
        /// The type of token
        /// </summary>
        private enum TokenType {
            /// <summary>
            /// literal string
            /// </summary>
            Literal,
            /// <summary>
            /// start of an Object
            /// </summary>
            StartBlock,
            /// <summary>
            /// end of an Object
            /// </summary>
            EndBlock,
            /// <summary>
            /// start of an Array
            /// </summary>
            StartArray,
            /// <summary>
            /// end of an Array
            /// </summary>
            EndArray,
            /// <summary>
            /// a comma
            /// </summary>
            Comma,
            /// <summary>
            /// a colon
            /// </summary>
            Colon,
            /// <summary>
            /// end of stream
            /// </summary>
            EOF
        }

        /// <summary>
        /// state for the TextReader
        /// </summary>
        private class State {
            /// <summary>
            /// scratch string builder
            /// </summary>
            private StringBuilder scratchBuilder;

            /// <summary>
            /// safely get a string builder
            /// </summary>
            /// <returns>cleared string builder</returns>
            public StringBuilder GetScratchBuilder() {
                // Created on first use and cleared on every call, so only one string can be built
                // at a time.
                if (scratchBuilder == null) {
                    scratchBuilder = new StringBuilder();
                }
                scratchBuilder.Length = 0;
                return scratchBuilder;
            }
        }

        /// <summary>
        /// Expect the next token from the stream is of the proper type
        /// </summary>
        /// <param name="stream">TextReader to read from</param>
        /// <param name="tok">type of token expected</param>
        /// <param name="type">the TokenType if it wasn't the proper type</param>
        /// <param name="state">the state to pass</param>
        /// <returns>true if the token was the proper type</returns>
        private static bool Expect(TextReader stream, TokenType tok, out TokenType type, State state) {
            // The token is consumed even when its type is not the expected one.
            Token val = ReadNextToken(stream, state);
            type = val.type;

            return val.type == tok;
        }

        /// <summary>
        /// Parse an array from the stream
        /// </summary>
        /// <param name="stream">stream to read from</param>
        /// <param name="state">state object</param>
        /// <returns>parsed array</returns>
        private static JsonArray ParseArray(TextReader stream, State state) {
            // The opening bracket is already consumed. An unclosed array at end of input returns
            // what was parsed, without error. Tokens that are not values, such as a leading comma
            // or a colon, are skipped rather than rejected.
            JsonArray result = new JsonArray();
            Token token = ReadNextToken(stream, state);
            bool loop = false;
            
            while ((token.type != TokenType.EOF) && (token.type != TokenType.EndArray)) {
                if (token.type == TokenType.Literal) {
                    result.Add(new JsonValue(token.value));
                    loop = true;
                }
                else if (token.type == TokenType.StartBlock) {
                    result.Add(ParseObject(stream, state));
                    loop = true;
                }
                else if (token.type == TokenType.StartArray) {
                    result.Add(ParseArray(stream, state));
                    loop = true;
                }
                token = ReadNextToken(stream, state);
                // A comma after a value is consumed here. Because loop is never reset, "[1 2]"
                // also parses as two values, and a trailing comma before the bracket is accepted.
                if (token.type == TokenType.Comma && loop) {
                    token = ReadNextToken(stream, state);
                }
            }
            return result;
        }

        /// <summary>
        /// Parse an object from the stream
        /// </summary>
        /// <param name="stream">stream to read from</param>
        /// <param name="state">state to use</param>
        /// <returns>parsed object</returns>
        private static JsonObject ParseObject(TextReader stream, State state) {
            // Keys may be quoted or unquoted literals. A missing colon, or a value that is not a
            // literal, object or array, throws. An unclosed object at end of input returns without
            // error.
            JsonObject result = new JsonObject();
            
            Token token = ReadNextToken(stream, state);
            bool loop = false;
            
            while ((token.type != TokenType.EOF) && (token.type != TokenType.EndBlock)) {
                if (token.type == TokenType.Literal) {
                    string literal = token.value; TokenType colon;
                    if (!Expect(stream, TokenType.Colon, out colon, state)) {
                        throw new Exception("Expected colon after name literal " + literal + ", got " + colon);
                    }
                    token = ReadNextToken(stream, state);
                    if (token.type == TokenType.Literal) {
                        result.Add(literal, new JsonValue(token.value));
                    }
                    else if (token.type == TokenType.StartBlock) {
                        result.Add(literal, ParseObject(stream, state));
                    }
                    else if (token.type == TokenType.StartArray) {
                        result.Add(literal, ParseArray(stream, state));
                    }
                    else {
                        throw new Exception("Unexpected " + token.type + " after block literal");
                    }
                    loop = true;
                }
                else {
                    throw new Exception("Unexpected " + token.type + " in block");
                }
                token = ReadNextToken(stream, state);
                // As with arrays, missing commas between members are tolerated.
                if (token.type == TokenType.Comma && loop) {
                    token = ReadNextToken(stream, state);
                }
            }

            return result;
        }

        /// <summary>
        /// Decode a string into a JsonBase object
        /// </summary>
        /// <param name="str">string to parse</param>
        /// <returns>JsonObject, JsonArray, or JsonValue</returns>
        public static JsonBase Decode(string str) {
            // A null string throws from StringReader. If the first token is neither a brace nor a
            // bracket, the whole input becomes one JsonValue, untrimmed and with any quotes kept.
            // Text after the top-level closing brace or bracket is ignored.
            using (StringReader reader = new StringReader(str)) {
                State state = new State();
                Token temp = ReadNextToken(reader, state);
                if (temp.type == TokenType.StartBlock) {
                    return ParseObject(reader, state);
                }
                if (temp.type == TokenType.StartArray) {
                    return ParseArray(reader, state);
                }
                return new JsonValue(str);
            }
        }

        /// <summary>
        /// Decode an object, optionally ensuring a 
        /// non-null return value
        /// </summary>
        /// <param name="str">string to parse</param>
        /// <param name="emptyOnNull">true to ensure a non-null result</param>
        /// <typeparam name="T">JsonBase subclass</typeparam>
        /// <returns>decoded object, or a new empty one if decoding failed and emptyOnNull is set</returns>
        public static T Decode<T>(string str, bool emptyOnNull = true) where T : JsonBase, new() {
            // The cast gives null when the decoded kind differs from T. For example,
            // Decode<JsonObject>("[1]") yields a new empty object when emptyOnNull is set. Parse
            // errors still throw.
            T value = Decode(str) as T;
            if (value == null && emptyOnNull) {
                return new T();
            }
            return value;
        }

        /// <summary>
        /// Encode a JsonValue
        /// </summary>
        /// <param name="obj">Value to encode</param>
        /// <param name="indent">Whether or not to indent</param>
        /// <returns>encoded object</returns>
        public static string Encode(JsonBase obj, bool indent = false) {
            // Null encodes to an empty string, not to the text null.
            if (obj == null) {
                return string.Empty;
            }
            return obj.Print(indent, 0);
        }
        #endregion
    }
}
