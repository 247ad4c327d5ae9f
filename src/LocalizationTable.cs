/*
 * Turns an Inspector-editable list of key and value pairs into a dictionary that is built on first
 * request and cached afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class StringEntry
{
	public StringEntry(string inKey, string inValue)
	{
		this.key = inKey;
		this.value = inValue;
	}

	public string key;

	public string value;
}

public class LocalizationTable : MonoBehaviour
{
	private void GenerateStringDictionary()
	{
		// A null list gives an empty dictionary; a repeated key makes Add throw an
		// ArgumentException.
		int num = (this.strings == null) ? 0 : this.strings.Count;
		this._stringDictionary = new Dictionary<string, string>(num);
		for (int i = 0; i < num; i++)
		{
			StringEntry stringEntry = this.strings[i];
			this._stringDictionary.Add(stringEntry.key, stringEntry.value);
		}
	}

	public Dictionary<string, string> GetStringDictionary()
	{
		// Built only once, so later edits to strings are not reflected.
		if (this._stringDictionary == null)
		{
			this.GenerateStringDictionary();
		}
		return this._stringDictionary;
	}

	public List<StringEntry> strings;

	private Dictionary<string, string> _stringDictionary;
}
