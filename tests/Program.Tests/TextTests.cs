/*
 * Tests localised text. Two in-memory language files feed a TextLoader, or a StringHolder
 * directly; keys are looked up with dotted paths through nested blocks. Values fill {name}
 * placeholders from the call's variables and then from global values. Block entries carry a scale,
 * and ConfigString labels show a key on a TextMesh and redraw when the language changes.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class TextTests
{
	/// <summary>
	/// An entry is "key: value;". A brace block holds nested keys, and a block with text and scale
	/// makes one entry whose scale has one or two numbers.
	/// </summary>
	const string English =
		"greet: Hello {player}, you have {count} keys;\n" +
		"title: { text: Nia Moss; scale: 2 0.5; }\n" +
		"logo: { text: ID; scale: 1.5; };\n" +
		"menu: {\n" +
		"  start: New game;\n" +
		"  options: { sound: Sound volume; };\n" +
		"};\n";

	/// <summary>
	/// Finnish has no title or logo, and writes its menu block on one line.
	/// </summary>
	const string Finnish =
		"greet: Hei {player}, sinulla on {count} avainta;\n" +
		"menu: { start: Uusi peli; options: { sound: Äänenvoimakkuus; }; };\n";

	static TextLoader.Language Lang(string code, string text)
	{
		return new TextLoader.Language { code = code, name = code, file = new TextAsset(Encoding.UTF8.GetBytes(text)) };
	}

	static TextLoader MakeLoader()
	{
		var langs = new List<TextLoader.Language> { Lang("en", English), Lang("fi", Finnish) };
		// English is the start language, and _defaultSysLang is false.
		return TestScene.Asset<TextLoader>("Texts", "_langs", langs, "_startLang", "en", "_defaultSysLang", false);
	}

	/// <summary>A label showing key on a TextMesh, set up before it wakes as a scene object would be.</summary>
	static ConfigString MakeLabel(TextLoader texts, string key, Vector3 scale)
	{
		var go = new GameObject("Label");
		// The object stays inactive until both fields are set, so the label first looks up its
		// text with them in place.
		go.SetActive(false);
		go.transform.localScale = scale;
		go.AddComponent<TextMesh>();
		var label = go.AddComponent<ConfigString>();
		TestScene.Set(label, "_texts", texts);
		TestScene.Set(label, "_string", key);
		go.SetActive(true);
		return label;
	}

	static Dictionary<string, string> Vars(params string[] pairs)
	{
		var vars = new Dictionary<string, string>();
		for (int i = 0; i + 1 < pairs.Length; i += 2) vars[pairs[i]] = pairs[i + 1];
		return vars;
	}

	[Fact]
	public void StringsFillVariablesAndLabelsRedrawWhenTheLanguageChanges()
	{
		TestScene.Fresh();
		var texts = MakeLoader();

		// Both placeholders are filled from the call's variables.
		Assert.Equal("Hello Nia, you have 3 keys", texts.GetStrings().GetString("greet", Vars("player", "Nia", "count", "3")));
		Assert.Equal("Sound volume", texts.GetStrings().GetString("menu.options.sound"));

		var start = MakeLabel(texts, "menu.start", Vector3.one);
		var greet = MakeLabel(texts, "greet", Vector3.one);
		greet.SetVars(Vars("player", "Nia", "count", "3"));
		Assert.Equal("New game", start.GetComponent<TextMesh>().text);
		Assert.Equal("Hello Nia, you have 3 keys", greet.GetComponent<TextMesh>().text);

		texts.SetLanguage("fi");
		// One frame runs after the language switch before the labels are read.
		Engine.Step();

		// Both labels show Finnish, and greet keeps the variables it was given before the switch.
		Assert.Equal("fi", texts.CurrentLangCode);
		Assert.Equal("Uusi peli", start.GetComponent<TextMesh>().text);
		Assert.Equal("Hei Nia, sinulla on 3 avainta", greet.GetComponent<TextMesh>().text);
		Assert.Equal("Äänenvoimakkuus", texts.GetStrings().GetString("menu.options.sound"));
	}

	[Fact]
	public void UnknownKeysAndVariablesAreShownAsWritten()
	{
		TestScene.Fresh();
		var strings = new StringHolder(Encoding.UTF8.GetBytes(English));

		// An unknown key comes back as the key itself.
		Assert.Equal("menu.quit", strings.GetString("menu.quit"));
		// "menu" names a block rather than a string, so it too comes back as written.
		Assert.Equal("menu", strings.GetString("menu"));
		// A placeholder with no variable stays as "{player}" while count is filled.
		Assert.Equal("Hello {player}, you have 2 keys", strings.GetString("greet", Vars("count", "2")));
		var full = strings.GetFullString("menu.quit");
		Assert.Equal("menu.quit", full.text);
		// An unknown key's full string has a scale of one.
		Assert.Equal(Vector2.one, full.scale);
	}

	[Fact]
	public void GlobalValuesFillWhatTheCallLeavesOpenInEveryLanguage()
	{
		TestScene.Fresh();
		var texts = MakeLoader();
		texts.SetGlobalValue("player", "Nia");
		texts.SetGlobalValue("count", "9");

		Assert.Equal("Hello Nia, you have 9 keys", texts.GetStrings().GetString("greet"));
		// The call's "Fox" wins over the global "Nia", while count still comes from the global
		// value.
		Assert.Equal("Hello Fox, you have 9 keys", texts.GetStrings().GetString("greet", Vars("player", "Fox")));

		texts.SetLanguage("fi");
		// Global values carry over the switch to Finnish.
		Assert.Equal("Hei Nia, sinulla on 9 avainta", texts.GetStrings().GetString("greet"));

		texts.ClearGlobalValue("count");
		// Clearing count brings back the literal placeholder.
		Assert.Equal("Hei Nia, sinulla on {count} avainta", texts.GetStrings().GetString("greet"));
	}

	[Fact]
	public void BlockEntriesCarryTheirScaleToTheLabel()
	{
		TestScene.Fresh();
		var texts = MakeLoader();
		var strings = texts.GetStrings();

		var title = strings.GetFullString("title");
		Assert.Equal("Nia Moss", title.text);
		// "2 0.5" gives separate x and y scales.
		Assert.Equal(new Vector2(2f, 0.5f), title.scale);
		// A single number, 1.5, scales both axes.
		Assert.Equal(new Vector2(1.5f, 1.5f), strings.GetFullString("logo").scale);
		Assert.Equal(Vector2.one, strings.GetFullString("menu.start").scale);

		var label = MakeLabel(texts, "title", new Vector3(2f, 2f, 1f));
		Assert.Equal("Nia Moss", label.GetComponent<TextMesh>().text);
		// The label's own scale (2, 2, 1) times the title's (2, 0.5) gives (4, 1, 1).
		Assert.Equal(new Vector3(4f, 1f, 1f), label.transform.localScale);

		label.SetString("menu.start");
		// An unscaled entry brings back (2, 2, 1), and returning to title gives (4, 1, 1) again
		// rather than (8, 0.5, 1). So the label keeps its base scale and does not multiply it
		// twice.
		Assert.Equal(new Vector3(2f, 2f, 1f), label.transform.localScale);
		label.SetString("title");
		Assert.Equal(new Vector3(4f, 1f, 1f), label.transform.localScale);
	}
}
