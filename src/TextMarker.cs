using System.Collections.Generic;

public class TextMarker
{
	public TextMarker(string markerValuePair)
	{
		if (string.IsNullOrEmpty(markerValuePair))
			throw new System.Exception("textpool error: empty markerValuePair");

		var indexOfColon = markerValuePair.IndexOf(':');
		if (indexOfColon == -1)
			throw new System.Exception("textpool error: no marker at markerValuePair");

		// Everything before the first colon is the name, so a name can never contain a colon while
		// the text may.
		markerName = markerValuePair.Substring(0, indexOfColon);

		var tail = markerValuePair.Remove(0, indexOfColon + 1);
		// A literal backslash-n in the source becomes a real line break.
		tail = tail.Replace("\\n", "\n");

		var indexOfMultilineStart = tail.IndexOf(TextParser.MULTI_LINE_START_MARKER);
		if (indexOfMultilineStart == 0)
		{
			var indexOfMultilineEnd = tail.IndexOf(TextParser.MULTI_LINE_END_MARKER);
			// The end marker must sit exactly at the tail's end; otherwise the construction fails
			// and the pool logs and skips this marker.
			if (indexOfMultilineEnd == tail.Length - TextParser.MULTI_LINE_END_MARKER.Length)
				tail = tail.Substring(indexOfMultilineStart + TextParser.MULTI_LINE_START_MARKER.Length, tail.Length - (TextParser.MULTI_LINE_START_MARKER.Length + TextParser.MULTI_LINE_END_MARKER.Length));
			else
				throw new System.Exception("textpool error: multiline markers doesn't match at " + markerName);
		}
			
		// The length check makes a tail consisting only of the changed-text marker count as
		// ordinary text.
		isChangedText = (tail.Length > TextParser.CHANGED_TEXT_MARKER.Length) && (tail.IndexOf(TextParser.CHANGED_TEXT_MARKER) == tail.Length - TextParser.CHANGED_TEXT_MARKER.Length);
		if (isChangedText)
			tail = tail.Substring(0, tail.Length - TextParser.CHANGED_TEXT_MARKER.Length);

		//--исключительный случай:
		//- после разделителя вариантов может идти перевод строки 
		//- при этом первый символ в вариантах игнорируем (не смотря на то, что он новая строка)
		//- одно это правило сложнее, чем полная обработка через вычерпывание строки
		int indOfNextVariant;
		do
		{
			indOfNextVariant = tail.IndexOf(TextParser.MULTI_VARIETY_DIVIDER);
			string variant;
			// A divider at position 0 is not treated as a split, so a tail starting with the
			// divider becomes a single variant and the loop stops.
			if (indOfNextVariant > 0)
			{
				variant = tail.Substring(0, indOfNextVariant);
				// Removes the variant plus one character, which assumes the divider is one
				// character long.
				tail = tail.Remove(0, indOfNextVariant + 1);
			}
			else
				variant = tail;

			//если в варианте первый символ \n, то его надо удалить
			if (variant.IndexOf('\n') == 0)
				variant = variant.Remove(0, 1);

			//если в варианте последний символ \n, то его надо удалить
			if ((variant.Length > 0) && (variant[variant.Length - 1] == '\n'))
				variant = variant.Remove(variant.Length - 1);

			// Empty variants are dropped, so "a||b" yields two variants, not three.
			if (variant != "")
				variants.Add(variant);
		} while (indOfNextVariant > 0);
	}



	//---Работа с вариантами---
	public string MarkerNameUpper
	{
		get { return markerName.ToUpper(); }
	}

	public string FirstVariant
	{
		get
		{
			if (variants.Count == 0)
				return "";
			else
				return variants[0];
		}
	}

	public string RandomVariant
	{
		get
		{
			if (variants.Count == 0)
				return "";
			else
				return variants[UnityEngine.Random.Range(0, variants.Count)];
		}
	}

	public bool IsChangedText
	{
		get { return isChangedText; }
	}

	/// <summary>
	/// Removes each start..end span, markers included, repeatedly; it stops at the first end marker
	/// that lies before the next start, and equal markers leave the string unchanged.
	/// </summary>
	public static string DeleteEverythingBetween(string s, string startMarker, string endMarker)
	{
		var workStr = s;

		if (startMarker != endMarker)
		{
			var startPos = workStr.IndexOf(startMarker);
			while (startPos > -1)
			{
				var endPos = workStr.IndexOf(endMarker);
				if (endPos < startPos)
					break;

				workStr = workStr.Remove(startPos, endPos - startPos + endMarker.Length);
				startPos = workStr.IndexOf(startMarker);
			}

		}

		return workStr;
	}

	/// <summary>
	/// Screen text drops not-for-screen spans and speech pauses, but keeps the not-to-speak content
	/// with just its markers removed.
	/// </summary>
	public static string GetScreen(string variant)
	{
		var screen = DeleteEverythingBetween(variant, TextParser.DO_NOT_SCREEN_START_MARKER, TextParser.DO_NOT_SCREEN_END_MARKER);
		screen = DeleteEverythingBetween(screen, TextParser.SPEECH_PAUSE_START_MARKER, TextParser.SPEECH_PAUSE_END_MARKER);

		screen = screen.Replace(TextParser.DO_NOT_SPEAK_START_MARKER, string.Empty);
		screen = screen.Replace(TextParser.DO_NOT_SPEAK_END_MARKER, string.Empty);

		return screen;
	}

	public static string EraseImageTags(string s)
	{
		var res = DeleteEverythingBetween(s, TextParser.DO_NOT_SCREEN_START_MARKER, TextParser.DO_NOT_SCREEN_END_MARKER);

		return res;
	}

	/// <summary>
	/// get speech text from variant without any markup with exceptions:
	///  * delete everything between "do not read markers" but "do not read markers"
	///		it is usually images
	///  * delete any marker-like strings (everything between "<" and ">" including these symbols)
	/// </summary>
	/// <param name="variant"> text under translate </param>
	/// <returns> pure speech text</returns>
	public static string GetSpeech(string variant, bool removeNewLineFromSpokenText = false)
	{
		var speech = DeleteEverythingBetween(variant, TextParser.DO_NOT_SPEAK_START_MARKER, TextParser.DO_NOT_SPEAK_END_MARKER);
		speech = speech.Replace(TextParser.DO_NOT_SCREEN_START_MARKER, string.Empty);
		speech = speech.Replace(TextParser.DO_NOT_SCREEN_END_MARKER, string.Empty);
		if (removeNewLineFromSpokenText)
			speech = speech.Replace('\n', ' ');

		// Finally strips anything shaped like a tag, such as "<b>".
		return DeleteEverythingBetween(speech, "<", ">");
	}
		
	public string ExportToString()
	{
		List<string> export = new List<string> ();
		//-склеим все варианты через разделители и разрежем на строки
		for (int i = 0; i < variants.Count; i++)
		{
			// Each variant is split into lines; the divider is appended to a variant's last line.
			export.AddRange (variants[i].Split(new char[]{'\n'}));

			//добавляем разделитель между вариантами, если этот вариант не последний
			if (i < variants.Count - 1)
				export [export.Count - 1] += TextParser.MULTI_VARIETY_DIVIDER;
		}

		//чистку разделителей перед пустыми строками делаем после изначальной разбивки, 
		//т.к. если есть разделитель в конце варианта + двойной перевод строки в начале другого,
		//то пустой строкой будет один перевод, а разделитель будет остутствовать
		//-все пустые строки превращаем в перевод строки, обработав разделители
		int ind = 0;
		while (ind < export.Count)
		{
			string str = export[ind];
			// An empty line becomes an escaped newline on the previous line, so blank lines
			// survive reparsing, which turns backslash-n back into a break.
			if (str == "")
			{
				if (ind > 0)
				{
					var lastStr = export [ind - 1];

					//добавляем перевод строки в любом варианте
					export [ind - 1] = lastStr + "\\n";
				}

				export.RemoveAt(ind);
			}
			else
			{
				ind++;
			}
		}

		//-склеиваем все входящие в поросок (длиной менее 80 символов) варианты перевода строкой 
		//например, для ролей
		ind = 1;
		while (ind < export.Count)
		{
			//проверка условия - длина меньше 80 символов
			if (export[ind - 1].Length + export[ind].Length < 80)
			{
				var lastStr = export [ind - 1];

				//если конец предыдущей строки содержит разделитель - просто добавляем на конец
				if (lastStr [lastStr.Length - 1] == TextParser.MULTI_VARIETY_DIVIDER [0])
					export [ind - 1] = lastStr + export [ind];
				else //иначе добавляем перевод строки между строками
					export[ind - 1] += "\\n" + export[ind];

				export.RemoveAt(ind);
			}
			else
				ind++;
		}

		// An export with no variants leaves the list empty, so this indexing fails for a
		// changed-text marker with no variants.
		if (isChangedText)
			export[export.Count - 1] += TextParser.CHANGED_TEXT_MARKER;

		// Multi-line wrapping is only needed when more than one line remains, matching what the
		// constructor unwraps.
		if (export.Count > 1)
		{
			export[0] = TextParser.MULTI_LINE_START_MARKER + export[0];
			export[export.Count - 1] += TextParser.MULTI_LINE_END_MARKER;
		}

		var res = markerComment;
		for (int i = 0; i < export.Count; i++)
		{
			if (i == 0)
				res += "\t" + markerName + ":" + export[i];
			else
				res += "\n\t\t" + export[i];
		}

		return res;
	}

	//---Данные
	public string markerName = "";
	private bool isChangedText = false;
	public List<string> variants = new List<string> ();

	public string markerComment = "";
}
