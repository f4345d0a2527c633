/*
 * Turns off three compiler warnings, then declares a struct of path and type byte arrays, counts
 * and an editor-only flag.
 */
#pragma warning disable 0162

#pragma warning disable 1635

#pragma warning disable 219

partial class UnitySourceGeneratedAssemblyMonoScriptTypes_v1
{
	struct MonoScriptData
	{
		public byte[] FilePathsData;
		public byte[] TypesData;
		public int TotalTypes;
		public int TotalFiles;
		public bool IsEditorOnly;
	}
}
