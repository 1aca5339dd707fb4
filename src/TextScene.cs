/*
 * Holds one scene's name, its markers in file order and the comment lines that preceded its
 * header. GetMarker compares names case-insensitively and returns the first match or null.
 * ExportToString writes the comment, an '@' header line and each marker's export, without a
 * trailing newline.
 */
using System.Collections.Generic;

public class TextScene
{
	public TextScene(string aSceneName)
	{
		sceneName = aSceneName;
	}

	public string SceneNameUpper
	{
		get { return sceneName.ToUpper(); }
	}

	//---Работа с маркерами
	public void AddMarker(TextMarker aMarker)
	{
		markers.Add(aMarker);
	}


	public TextMarker GetMarker(string aMarkerName)
	{
		aMarkerName = aMarkerName.ToUpper();
		foreach (TextMarker marker in markers)
		{
			if (marker.MarkerNameUpper == aMarkerName)
				return marker;
		}

		return null;
	}

	public string ExportToString()
	{
		var res = sceneComment;
		res += "@" + sceneName + "\n";

		foreach (var marker in markers)
			res += marker.ExportToString() + "\n";

		if (res.Length > 0 && res[res.Length - 1] == '\n')
			res = res.Remove(res.Length - 1);

		return res;
	}


	//---Данные
	public string sceneName = "";
	public List<TextMarker> markers = new List<TextMarker>();

	public string sceneComment = "";
}
