// Stand-in for the game's image server (port 5000): a small in-memory list of labelled images, served as blank PNGs.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

public static class Images
{
    /// <summary>The image list: one word per image; every tile of an image carries that word with its tile number.</summary>
    public static readonly string[] Words = { "Apfel", "Baum", "Haus", "Hund", "Katze", "Auto", "Ball", "Blume", "Brot", "Tisch", "Stuhl", "Vogel",
                                              "Wurst", "Saft", "Kuchen", "Mantel", "Buch", "Arzt", "Kamm", "Geschenk" };
    /// <summary>The theme (the client's content category) of each image of the list.</summary>
    private static readonly string[] Themes = { "FoodWoMeat", "Plants", "MyWorld", "Animals", "Animals", "Vehicles", "Sports", "Plants", "FoodWoMeat", "DailyLiving", "DailyLiving", "Animals",
                                                "FoodWMeat", "Drinks", "Sweets", "Clothes", "Hobbies", "Professions", "Beauty", "Surprise" };

    public static string[] DifficultyNames(string training) => training == "ATFO"
        ? new[] { "D1", "D2", "D3", "D4", "D5", "D6", "D7", "D8" }
        : new[] { "easy", "medium", "hard", "crazy" };

    private static int TileCount(string training) => training == "VISE" ? 36 : 16;

    public static string IdOf(int index) => "img" + index;

    /// <summary>The picture made for a word asked (APHA's words): "w" and the word's UTF-8 in hex.</summary>
    private static string IdOf(string word) => "w" + Convert.ToHexString(Encoding.UTF8.GetBytes(word));

    /// <summary>The word an image ID shows (an image of the list, or a picture made for a word asked); null for none.</summary>
    public static string WordOf(string id)
    {
        if (id.StartsWith("w") && id.Length % 2 == 1 && id.Skip(1).All(Uri.IsHexDigit))
            return Encoding.UTF8.GetString(Convert.FromHexString(id.Substring(1)));
        return int.TryParse(id.Replace("img", ""), out int i) && i >= 0 && i < Words.Length ? Words[i] : null;
    }

    /// <summary>The images of the themes asked (contentCats), for each difficulty.</summary>
    public static JsonObject ImgList(string training, JsonNode contentCats)
    {
        var themes = contentCats.AsArray().Select(c => (string)c).ToList();
        var chosen = Enumerable.Range(0, Words.Length).Where(i => themes.Contains(Themes[i])).ToList();
        var ids = new JsonObject();
        var labelsOk = new JsonObject();
        foreach (var name in DifficultyNames(training))
        {
            ids[name] = new JsonArray(chosen.Select(i => (JsonNode)IdOf(i)).ToArray());
            labelsOk[name] = new JsonArray(chosen.Select(_ => (JsonNode)true).ToArray());
        }
        return new JsonObject { ["doKeepListOrdering"] = false, ["ids"] = ids, ["tileLblsOK"] = labelsOk };
    }

    /// <summary>For each word asked, a picture labelled with it.</summary>
    public static JsonObject ImgListAPHA(JsonNode words)
    {
        var imgs = new JsonObject();
        foreach (var word in words.AsArray().Select(w => (string)w))
        {
            if (!imgs.ContainsKey(word))
                imgs[word] = new JsonArray(new JsonObject { ["id"] = IdOf(word), ["idx"] = 0 });
        }
        return new JsonObject { ["doKeepListOrdering"] = false, ["imgs4words"] = imgs };
    }

    /// <summary>Labels of every tile (index = tile number) and one URL per requested tile, in order.</summary>
    public static JsonObject GetImg(string baseUrl, string id, string training, JsonNode tiles)
    {
        int Part(int tile) => training == "VISE" ? tile / 2 : tile;   // VISE pairs tiles 2k and 2k+1: one picture
        string word = WordOf(id);
        var labels = new JsonArray(Enumerable.Range(0, TileCount(training)).Select(t => (JsonNode)(word + " " + Part(t))).ToArray());
        var urls = new JsonArray(tiles.AsArray().Select(t => (JsonNode)$"{baseUrl}tile/{id}/{Part((int)t)}.png").ToArray());
        return new JsonObject { ["tileLabels"] = labels, ["urls"] = urls };
    }

    /// <summary>A blank PNG (8x8 unless a size is given), its shade taken from the label, the label kept in a tEXt chunk.</summary>
    public static byte[] Png(string label, int width = 8, int height = 8)
    {
        byte shade = (byte)(128 + label.Sum(c => c) % 120);
        var raw = new MemoryStream();
        for (int y = 0; y < height; y++)
        {
            raw.WriteByte(0);
            for (int x = 0; x < width * 3; x++)
                raw.WriteByte(shade);
        }
        var packed = new MemoryStream();
        using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true))
            raw.WriteTo(z);
        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        Chunk(png, "IHDR", new byte[] { 0, 0, (byte)(width >> 8), (byte)width, 0, 0, (byte)(height >> 8), (byte)height, 8, 2, 0, 0, 0 });
        Chunk(png, "tEXt", Encoding.Latin1.GetBytes("Title\0" + label));
        Chunk(png, "IDAT", packed.ToArray());
        Chunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    private static void Chunk(Stream png, string type, byte[] data)
    {
        byte[] typeAndData = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        WriteBigEndian(png, (uint)data.Length);
        png.Write(typeAndData);
        WriteBigEndian(png, Crc(typeAndData));
    }

    private static void WriteBigEndian(Stream s, uint v) => s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });

    private static uint Crc(byte[] bytes)
    {
        uint crc = 0xFFFFFFFF;
        foreach (byte b in bytes)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++)
                crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
        }
        return crc ^ 0xFFFFFFFF;
    }
}
