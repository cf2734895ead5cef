/*
 * Writes JSON text straight into a buffer, one value after another, with no tree in between
 * (the ship battle log writes one small object per event). Commas go in by themselves.
 */
using System.Globalization;
using System.Text;

public class SimpleJsonWriter {
	private readonly StringBuilder _text = new StringBuilder();
	private bool _needsComma;

	public void StartArray() { Open('['); }
	public void EndArray() { Close(']'); }
	public void StartObject() { Open('{'); }
	public void EndObject() { Close('}'); }

	public void WriteInt(string key, int value) {
		Key(key);
		_text.Append(value.ToString(CultureInfo.InvariantCulture));
		_needsComma = true;
	}

	public void WriteFloat(string key, float value) {
		Key(key);
		_text.Append(value.ToString("R", CultureInfo.InvariantCulture));
		_needsComma = true;
	}

	public override string ToString() {
		return _text.ToString();
	}

	private void Open(char bracket) {
		if (_needsComma) {
			_text.Append(',');
		}
		_text.Append(bracket);
		_needsComma = false;
	}

	private void Close(char bracket) {
		_text.Append(bracket);
		_needsComma = true;
	}

	// Keys are the log's own short names, so they need no escaping.
	private void Key(string key) {
		if (_needsComma) {
			_text.Append(',');
		}
		_text.Append('"').Append(key).Append("\":");
	}
}
