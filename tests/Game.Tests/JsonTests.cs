/*
 * Tests for the JSON library: how missing, null and wrongly typed nodes read, which text fails to
 * parse, what survives a write-then-parse round trip, the implicit conversions, and how
 * JSONBasedClass subclasses convert to and from arrays and objects. Item is the small
 * JSONBasedClass that the last test converts through lists and dictionaries.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Tools.Extensions;
using Xunit;

public class JsonTests
{
    public class Item : JSONBasedClass
    {
        public string Id;
        public int Value;

        public override void Init(JSONObject json)
        {
            Value = json["value"].AsInt;
        }

        /// <summary>
        /// ConvertIntoDictionary passes each entry's key here, which is why map["y"].Id is "y" in
        /// the last test.
        /// </summary>
        public override void Init(JSONObject json, string id)
        {
            Id = id;
            Init(json);
        }

        public override JSONObject ToJSON()
        {
            return new JSONObject { { "value", Value } };
        }
    }

    [Fact]
    public void MissingKeysAndWrongKinds_ReadAsDefaults()
    {
        JSONObject json = JSON.Parse("{\"n\":null,\"s\":\"abc\",\"i\":7,\"o\":{\"k\":1},\"a\":[1]}").AsObject;

        // An absent key and an explicit null read the same way. The node compares equal to null,
        // yet its members can still be read without throwing: AsArray is null, while AsObject is
        // an empty object.
        foreach (string key in new[] { "missing", "n" })
        {
            JSONNode node = json[key];
            // Both == and != are checked because each is overloaded separately.
            Assert.True(node == null);
            Assert.False(node != null);
            Assert.Null(node.AsString);
            Assert.Equal(0, node.AsInt);
            Assert.False(node.AsBool);
            Assert.Null(node.AsArray);
            Assert.Equal(0, node.AsObject.Count);
            Assert.Equal(0, node.Count);
            Assert.True(node["deeper"][0] == null);
            Assert.Null((string)node);
        }
        // Has tells the two cases apart: "n" exists with a null value, and "missing" does not
        // exist.
        Assert.True(json.Has("n"));
        Assert.False(json.Has("missing"));

        // Wrong kinds: a number is no string, a string is no number, a leaf is no container.
        Assert.Null(json["i"].AsString);
        Assert.Equal(0, json["s"].AsInt);
        Assert.Null(json["s"].AsObject);
        Assert.Null(json["s"].AsArray);
        Assert.Null(json["o"].AsArray);
        Assert.Null(json["a"].AsObject);
        Assert.True(json["a"][5] == null);
        Assert.True(json["o"].IsObject && !json["o"].IsArray);
        Assert.True(json["a"].IsArray && !json["a"].IsObject);

        // Objects keep insertion order, so position 0 is the first key.
        Assert.Equal(5, json.Count);
        Assert.Equal(new[] { "n", "s", "i", "o", "a" }, json.Keys);
        // Index 2 follows n, s, i, so it is "i" and its value is 7.
        Assert.True(json[2] == 7);
        Assert.True(json["i"] != -1);
        Assert.True(json["s"] == "abc");
    }

    [Theory]
    [InlineData(null)]
    [InlineData("not json")]
    [InlineData("{\"a\":1")]
    [InlineData("{} trailing")]
    public void Parse_InvalidTextGivesNull(string text)
    {
        Assert.True(JSON.Parse(text) == null);
        // is null skips the overloaded ==, so this proves that Parse returns no node at all rather
        // than a node equal to null.
        Assert.True(JSONNode.Parse(text) is null);
    }

    [Fact]
    public void RoundTrip_KeepsLongsEscapesAndKinds()
    {
        // Covers the characters that must be escaped, a control character, a non-ASCII letter and
        // an emoji outside the basic plane.
        string tricky = "quote \" backslash \\ slash / newline \n tab \t \u0001 é 😀";
        JSONObject json = new JSONObject
        {
            { "timestamp", 1700000000123L },
            { "big", long.MaxValue },
            { "text", tricky },
            { "none", (string)null },
            { "flag", true },
            { "ratio", 0.25f },
            { "list", new JSONArray { "x", 1, new JSONObject() } }
        };
        string text = json.ToString();
        // The escaped \n inside tricky must not show up as a raw line break; the output is
        // compact.
        Assert.DoesNotContain("\n", text);
        // Whitespace around tokens is dropped on output, and 2.5 keeps its fraction.
        Assert.Equal("{\"a\":[1,2.5,\"b\"],\"c\":null}", JSON.Parse(" { \"a\" : [ 1 , 2.5 , \"b\" ] , \"c\" : null } ").ToString());

        JSONObject back = JSON.Parse(text) as JSONObject;
        Assert.NotNull(back);
        // Writing the parsed copy again gives the same text, so key order and number formats are
        // stable.
        Assert.Equal(text, back.ToString());
        // 1700000000123 is above int range, so this checks that the full long value is kept.
        Assert.True(back["timestamp"] == 1700000000123L);
        Assert.Contains("\"big\":9223372036854775807", text);
        Assert.Equal(tricky, back["text"].AsString);
        Assert.True(back["none"] == null);
        Assert.True(back["flag"].AsBool);
        Assert.Equal(0.25f, (float)back["ratio"]);
        Assert.Equal(3, back["list"].Count);
        Assert.Equal("\"x\"", back["list"][0].Stringified);
        Assert.Equal("é\u00e9", JSON.Parse("\"\\u00e9\\u00E9\"").AsString);
    }

    [Fact]
    public void Conversions_BothWays()
    {
        JSONObject json = new JSONObject();
        json.Add("id", "a");
        // Adding an existing key replaces its value rather than adding a second entry, so the
        // count stays 3 and "id" reads "b".
        json.Add("id", "b");
        // Accumulate returns the object, so calls can be chained.
        json.Accumulate("count", 3).Accumulate("on", true);
        Assert.Equal(3, json.Count);

        string id = json["id"];
        int count = json["count"];
        bool on = json["on"];
        Assert.Equal("b", id);
        Assert.Equal(3, count);
        Assert.True(on);
        // A container converts to its JSON text.
        Assert.Equal("[\"Bot\"]", (string)new JSONArray { "Bot" });
    }

    [Fact]
    public void JSONBasedClasses_ConvertThroughToJSON()
    {
        JSONArray array = new JSONArray { new Item { Value = 4 } };
        // A null Item is stored as a JSON null, and the Item in the array is written through its
        // ToJSON.
        JSONObject json = new JSONObject { { "item", (Item)null }, { "items", array } };
        Assert.True(json["item"] == null);
        Assert.Equal("{\"item\":null,\"items\":[{\"value\":4}]}", json.ToString());

        List<Item> items = json["items"].AsArray.ConvertIntoList<Item>();
        Assert.Equal(4, Assert.Single(items).Value);
        // The missing key's AsArray is null, and ConvertIntoList turns that into an empty list.
        Assert.Empty(json["missing"].AsArray.ConvertIntoList<Item>());
        Assert.Equal(array.ToString(), items.ConvertIntoJSONArray().ToString());

        Dictionary<string, Item> map = JSON.Parse("{\"x\":{\"value\":1},\"y\":{\"value\":2}}").AsObject.ConvertIntoDictionary<Item>();
        Assert.Equal("y", map["y"].Id);
        Assert.Equal(2, map["y"].Value);
        Assert.Equal("{\"x\":{\"value\":1},\"y\":{\"value\":2}}", map.ConvertToJSON().ToString());

        // The missing key's AsObject is an empty object, so the holder starts with an empty Data.
        JSONObjectClass holder = json["missing"].AsObject.ConvertInto<JSONObjectClass>();
        Assert.Equal(0, holder.Data.Count);
        // Init keeps the given instance as Data, and converting the holder to JSONNode returns
        // that same instance.
        holder.Init(json);
        Assert.Same(json, holder.Data);
        Assert.Same(json, (JSONNode)holder);
    }
}
