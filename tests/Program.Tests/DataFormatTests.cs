/*
 * Round-trip tests for two text formats. SmallJson decodes a document with escaped quotes,
 * backslashes, control escapes, numbers and nested empty containers, and must encode back to text
 * that decodes to the same values. It must also reject bad input with set messages. Config text
 * parses to tree, list and text nodes, and Print writes text that parses back to the same tree.
 */
using System;
using System.IO;
using System.Text;
using Config;
using SmallJson;
using Xunit;

[Collection("engine")]
public class DataFormatTests
{
	const string Document = @"{
		""name"": ""Nia \""Moss\"""",
		""path"": ""C:\\new\\tab"",
		""lines"": ""one\ntwo\tthree"",
		""level"": 3, ""ratio"": 0.25, ""ok"": true,
		""items"": [1, ""two"", {""deep"": [[], {}]}],
		""nested"": {""inner"": {""x"": -4}}
	}";

	static void AssertDocument(JsonObject doc)
	{
		Assert.Equal("Nia \"Moss\"", doc.GetString("name"));
		Assert.Equal("C:\\new\\tab", doc.GetString("path"));
		Assert.Equal("one\ntwo\tthree", doc.GetString("lines"));
		Assert.Equal(3, doc.GetInt("level"));
		Assert.Equal(0.25, doc.GetDouble("ratio"));
		Assert.True(JsonValue.GetBool(doc.Get<JsonValue>("ok")));
		JsonArray items = doc.GetArray("items");
		Assert.Equal(3, items.Length);
		Assert.Equal(1, items.GetInt(0));
		Assert.Equal("two", items.GetString(1));
		JsonArray deep = items.GetObject(2).GetArray("deep");
		Assert.Equal(0, deep.GetArray(0).Length);
		Assert.Equal(0, deep.GetObject(1).Length);
		Assert.Equal(-4, doc.GetObject("nested").GetObject("inner").GetInt("x"));
	}

	[Fact]
	public void JsonDocumentsDecodeAndEncodeBackToEqualValues()
	{
		JsonObject doc = JsonBase.Decode<JsonObject>(Document);
		AssertDocument(doc);

		AssertDocument(JsonBase.Decode<JsonObject>(JsonBase.Encode(doc)));
		// The document is checked after both encodings, with and without the second argument.
		AssertDocument(JsonBase.Decode<JsonObject>(JsonBase.Encode(doc, true)));

		var built = new JsonObject();
		built.Add("a", 1);
		built.Add("b", "say \"hi\"\\now");
		var list = new JsonArray();
		list.Add(2.5);
		list.Add("x");
		built.Add("c", list);
		// The encoder writes no space after a comma but one after each colon, and it escapes
		// quotes and backslashes.
		Assert.Equal("{\"a\": 1,\"b\": \"say \\\"hi\\\"\\\\now\",\"c\": [2.5,\"x\"]}", JsonBase.Encode(built));

		// Setting past the end pads with nulls.
		var padded = new JsonArray();
		padded[2] = new JsonValue(7);
		Assert.Equal("[null,null,7]", JsonBase.Encode(padded));
	}

	[Fact]
	public void BadJsonIsRefusedAsItsCodeSays()
	{
		Assert.Equal("Expected colon after name literal a, got Literal", Assert.Throws<Exception>(() => JsonBase.Decode("{\"a\" 1}")).Message);
		Assert.Equal("Unexpected EndBlock after block literal", Assert.Throws<Exception>(() => JsonBase.Decode("{\"a\": }")).Message);
		Assert.Equal("Unexpected StartArray in block", Assert.Throws<Exception>(() => JsonBase.Decode("{[1]}")).Message);
		// Reading the number 1.5 with GetInt fails instead of rounding.
		Assert.Throws<FormatException>(() => JsonBase.Decode<JsonObject>("{\"n\": 1.5}").GetInt("n"));

		// Asking for an object when the text holds an array gives an empty object by default, and
		// null when the second argument is false.
		Assert.Equal(0, JsonBase.Decode<JsonObject>("[1]").Length);
		Assert.Null(JsonBase.Decode<JsonObject>("[1]", false));
		// Bare text with no brackets or quotes still decodes, as a single value.
		Assert.IsType<JsonValue>(JsonBase.Decode("plain"));
		Assert.Equal(string.Empty, JsonBase.Encode(null));
	}

	static ConfigTreeNode Parse(string text)
	{
		using (var reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text))))
			return ConfigNode.Parse(reader);
	}

	static void AssertConfig(ConfigTreeNode root)
	{
		// The quoted value keeps its colon as part of the text.
		Assert.Equal("Nia: Moss", root.GetNode<ConfigTextNode>("name").Value);
		Assert.Equal("12", root.GetNode<ConfigTextNode>("size").Value);
		ConfigTreeNode window = root.GetNode<ConfigTreeNode>("window");
		Assert.Equal("640", window.GetNode<ConfigTextNode>("w").Value);
		Assert.Equal("full", window.GetNode<ConfigTreeNode>("mode").GetNode<ConfigTextNode>("kind").Value);
		ConfigListNode langs = root.GetNode<ConfigListNode>("langs");
		Assert.Equal(4, langs.Length);
		Assert.Equal("en", langs.IndexAt<ConfigTextNode>(0).Value);
		Assert.Equal("de", langs.IndexAt<ConfigTextNode>(1).Value);
		Assert.Equal("sv", langs.IndexAt<ConfigTreeNode>(2).GetNode<ConfigTextNode>("code").Value);
		Assert.Equal("2", langs.IndexAt<ConfigListNode>(3).IndexAt<ConfigTextNode>(1).Value);
		Assert.Null(langs.IndexAt(4));
		Assert.Null(root.GetNode("missing"));
	}

	[Fact]
	public void ConfigTextParsesToNodesAndValuesAndPrintsBack()
	{
		// Comment lines are skipped. The repeated key "size" is listed only once, in the position
		// of its first appearance.
		ConfigTreeNode root = Parse("\n// settings\nname: \"Nia: Moss\";\nsize: 12;\n  // the window\nwindow: { w: 640; h: 480; mode: { kind: full; }; };\nlangs: [en, de, { code: sv; }, [1, 2]];\nsize: 12;\n");
		AssertConfig(root);
		Assert.Equal(new[] { "name", "size", "window", "langs" }, root.GetKeys());

		var buffer = new MemoryStream();
		// Disposing the writer flushes it into the buffer before the buffer is read. ToArray still
		// works after the MemoryStream is closed.
		using (var writer = new StreamWriter(buffer))
			root.Print(writer, 0);
		AssertConfig(Parse(Encoding.UTF8.GetString(buffer.ToArray())));
	}
}
