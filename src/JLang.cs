using System;
using UnityEngine;

/// <summary>
/// Two-language text: Korean when the system language is Korean, otherwise English. A missing text
/// falls back to the other language, and with neither the result is string.Empty.
/// </summary>
public static class JLang {
	[Serializable]
	public class Data {
		public string	en;
		public string	ko;

		public Data() { }
		public Data(string _en, string _ko) {
			en	= _en;
			ko	= _ko;
		}
	}

	[Serializable]
	public class LongData {
		public string	en;
		public string	ko;

		public LongData() { }
		public LongData(string _en, string _ko) {
			en	= _en;
			ko	= _ko;
		}
	}

	static bool isKorean {
		get { return Application.systemLanguage == SystemLanguage.Korean; }
	}

	public static string Get(this string _en, string _ko) {
		string first_	= isKorean ? _ko : _en;
		string second_	= isKorean ? _en : _ko;

		if (!string.IsNullOrEmpty(first_)) return first_;
		if (!string.IsNullOrEmpty(second_)) return second_;
		return string.Empty;
	}

	public static string ToLang(this string _en, string _ko) {
		return Get(_en, _ko);
	}

	public static string Get(this Data _data) {
		return ToStr(_data);
	}

	public static string ToStr(this Data _data) {
		if (_data == null) return string.Empty;
		return Get(_data.en, _data.ko);
	}

	public static string ToStr(this LongData _data) {
		if (_data == null) return string.Empty;
		return Get(_data.en, _data.ko);
	}
}
