/*
 * Options component bound to a reflected field and its option attribute, loading its value from
 * config.
 */
using System.Reflection;

public interface IOptionsComponent
{
	void GetValueFromConfig();

	void SetData(FieldInfo fieldInfo, HurtworldOptionAttribute optionAttribute);
}
