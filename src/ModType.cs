/// <summary>
/// The names are sprite names in mods_atlas (type_id), so keep them lower case.
/// </summary>
public enum ModType {
	duration,
	style,
	extra
}
