namespace FenviVo.Generic
{
	/// <summary>
	/// A key and its value, both text; an encoder profile is kept as its bitrate and its name.
	/// </summary>
	public class KeyValue
	{
		private string _key = "";
		private string _value = "";

		public KeyValue(string key, string value)
		{
			_key = key;
			_value = value;
		}

		public string Key
		{
			get{return _key;}
		}

		public string Value
		{
			get{return _value;}
		}
	}
}
