/*
 * Loads a localized text pool for a module and locale, choosing between a copy in persistent
 * storage and a bundled Resources text asset by the version number each contains. When the
 * resource copy is newer, it is saved over the stored copy. The text is parsed line by line into
 * scenes, which start at '@' headers and hold markers. Comment lines starting with ';' attach to
 * the next scene or marker, and every line before the first scene header becomes the pool comment.
 * Scene and marker lookups ignore case, and ExportToString writes the structure back as text.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class TextPool
{
	const string TEXT_ASSET_VERSION_MARKER = "textassetversion:";

	private string ReadPoolContentFromFile(out string poolName)
	{
		string content = null;

		// For example, module "menu" and locale "en" give "menu.en.txt" under the persistent data
		// folder.
		poolName = Path.Combine(Application.persistentDataPath, moduleName + "." + locale+".txt");

		Debug.Log("ReadPoolContentFromFile: " + poolName);

		if (File.Exists(poolName))
		{
			StreamReader file = File.OpenText(poolName);
			if (file != null)
			{
				content = file.ReadToEnd();
				file.Close();
			}
			else
				throw new System.Exception("can't open text: " + poolName);
		}

		// Returns null when no file exists, which GetTextAssetVersion treats as version 0.
		return content;
	}

	public static void WritePoolContentToFile(string aModuleName, string aLocale, string poolContent)
	{
		string poolName = Path.Combine(Application.persistentDataPath, aModuleName + "." + aLocale + ".txt");

		Debug.Log("WritePoolContentToFile: " + poolName);

		StreamWriter file = File.CreateText (poolName);
		file.Write (poolContent);
		file.Close ();
	}

	public string ReadPoolContentFromResource(out string poolName)
	{
		string content = null;

		string path = "Text/" + moduleName;
		// Resources paths have no extension, e.g. "Text/menu/menu.en".
		poolName = Path.Combine(path, moduleName + "." + locale);

		Debug.Log("ReadPoolContentFromResource: " + poolName);

		try
		{
			TextAsset asset = Resources.Load(poolName) as TextAsset;
			if (asset != null)
			{
				content = asset.ToString();
			}
		}
		catch (System.Exception error)
		{
			// Load errors are only logged, so the method returns null and the constructor falls
			// back to the file copy.
			Debug.LogError(error.Message);
		}


		return content;
	}

	public TextPool (string aModuleName, string aLocale)
	{
		moduleName = aModuleName;
		locale = aLocale;

		string poolName;

		string stringPool = ReadPoolContentFromFile(out poolName);
		int versionFromFile = GetTextAssetVersion (stringPool);

		string poolNameFromResource;

		string stringPoolFromResource = ReadPoolContentFromResource(out poolNameFromResource);
		int versionFromResource = GetTextAssetVersion (stringPoolFromResource);

		// A tie keeps the stored copy. For example, file version 3 and resource version 4 make the
		// resource win. If neither source exists, both versions are 0 and the check below throws.
		if (versionFromResource > versionFromFile)
		{
			//-мы нашли textasset с бОльшей версией - пользоваться надо им
			//-но надо сохранить в памяти
			WritePoolContentToFile (moduleName, locale, stringPoolFromResource);

			poolName = poolNameFromResource;
			stringPool = stringPoolFromResource;
		}

		if (string.IsNullOrEmpty (stringPool))
			throw new System.Exception("unable to read textpool: " + poolName);

		// Trimming each row strips a trailing '\r' from CRLF text and the tab indentation that
		// ExportToString writes.
		var rows = new List<string>(stringPool.Split(new char[] { '\n' }));

		for (int i = 0; i < rows.Count; i++)
		{
			rows[i] = rows[i].Trim();
		}

		TextScene curScene = null;
		string nextCommentLine = "";

		for (int i = 0; i < rows.Count; i++)
		{
			//empty strings - just skip
			if (rows[i] == "")
			{
				rows.RemoveAt(i);
				// Decrementing makes the loop re-examine the same index after the removal.
				i--;
				continue;
			}

			char firstChar = rows[i][0];
			//scene header
			if (firstChar == '@')
			{
				curScene = new TextScene(rows[i].Remove(0, 1)); //remove scene header symbol and create new scene
				curScene.sceneComment = nextCommentLine;
				nextCommentLine = "";
				AddScene(curScene);
				continue;
			}

			//comment line at the pool root
			if (curScene == null)
			{
				// This check comes before the ';' test, so ';' lines before the first scene also
				// go to the pool comment, which is where TextAssetVersion looks for the version
				// marker.
				poolComment += rows[i] + "\n";
				continue;
			}

			//comment line
			if (firstChar == ';')
			{
				nextCommentLine += rows[i] + "\n";
				continue;
			}

			//маркер, надо построчно читать, пока не найдется терминатор
			string markerLine = rows[i];

			// A start marker without an end marker on the same row pulls in the following rows
			// until the end marker appears. Later empty rows have not been removed yet, so the
			// length test skips them, and ';' rows inside the block are dropped.
			int indexOfMultilineStart = markerLine.IndexOf(TextParser.MULTI_LINE_START_MARKER);
			if ((indexOfMultilineStart > -1)
				&& (markerLine.IndexOf(TextParser.MULTI_LINE_END_MARKER) == -1))
			{
				do
				{
					i++;
					if ((rows[i].Length > 0) && (rows[i][0] != ';'))
					{
						markerLine += "\n" + rows[i];
					}
				}
				while (markerLine.IndexOf(TextParser.MULTI_LINE_END_MARKER) == -1);
			}

			// A bad marker is logged and skipped. Because the reset below is never reached, its
			// pending comment carries over to the next marker.
			try
			{
				TextMarker newMarker = new TextMarker(markerLine);
				newMarker.markerComment = nextCommentLine;
				nextCommentLine = "";
				curScene.AddMarker(newMarker);
			}
			catch (System.Exception error)
			{
				Debug.LogError(error.Message + " (" + markerLine + ") ");
			}
				

		}
	}


	public TextMarker GetMarkerEdit(string aSceneName, string aMarkerName)
	{
		TextMarker theMarker = null;

		var theScene = GetScene(aSceneName);
		if (theScene != null)
			theMarker = theScene.GetMarker(aMarkerName);

		return theMarker;
	}

	/// <summary>
	/// Returns null when either the scene or the marker is not found.
	/// </summary>
	public TextMarker GetMarker(string aSceneName, string aMarkerName)
	{
		return GetMarkerEdit(aSceneName, aMarkerName);
	}

	//---Работа со сценами
	public void AddScene(TextScene aScene)
	{
		scenes.Add(aScene);
	}

	public TextScene GetScene(string aSceneName)
	{
		// Names are compared upper-cased. With duplicate names, the first scene added wins.
		aSceneName = aSceneName.ToUpper();
		foreach (TextScene scene in scenes)
		{
			if (scene.SceneNameUpper == aSceneName)
				return scene;
		}

		return null;
	}

	//---Работа с поростыми текстами
	public int TextAssetVersion
	{
		get { return GetTextAssetVersion (poolComment); }
	}

	/// <summary>
	/// Finds the first case-insensitive occurrence of the marker and parses the rest of that line.
	/// For example, "TextAssetVersion: 12\n" gives 12. Null, empty, missing or unparsable input
	/// gives 0.
	/// </summary>
	public static int GetTextAssetVersion(string assetText)
	{
		int version = 0;

		if (!string.IsNullOrEmpty (assetText))
		{
			int ind = assetText.ToLower ().IndexOf (TEXT_ASSET_VERSION_MARKER);
			if (ind > -1)
			{
				string sVersion = assetText.Remove (0, ind + TEXT_ASSET_VERSION_MARKER.Length);
				int eolInd = sVersion.IndexOf ('\n');
				if (eolInd > 0)
					sVersion = sVersion.Remove (eolInd).Trim ();

				if (!int.TryParse (sVersion, out version))
					version = 0;
			}
		}

		return version;
	}

	public string ExportToString()
	{
		var res = poolComment;
		foreach (var scene in scenes)
			res += scene.ExportToString() + "\n";

		// Drops the final newline left by the last scene, so the export does not end with a blank
		// line.
		if (res.Length > 0 && res[res.Length - 1] == '\n')
			res = res.Remove(res.Length - 1);

		return res;
	}

	//---Данные
	public string moduleName = "";
	public string locale = "";
	public List<TextScene> scenes = new List<TextScene> ();

	public string poolComment = "";

	public void CheckForMarkerLink(string sceneName, string markerName, out string otherModuleName, out string otherSceneName, out string otherMarkerName)
	{
		otherModuleName = null;
		otherSceneName = sceneName;
		otherMarkerName = markerName;

		TextMarker marker = GetMarker(sceneName, markerName);

		if (marker == null )
		{
			return;
		}

		string text = marker.FirstVariant;
		if (text.IndexOf('@') == 0)
		{
			text = text.Remove(0,1);

			int indexAt = text.IndexOf('@');
			if (indexAt > 0)
			{
				otherModuleName = text.Substring(0, indexAt);
				text = text.Remove(0, indexAt+1);
			}

			otherSceneName = text;
			
			int indexDot = text.IndexOf('.');
			if (indexDot > 0)
			{
				otherMarkerName = text.Substring(indexDot + 1);
				otherSceneName = text.Remove(indexDot);
			}
		}
	}

}
