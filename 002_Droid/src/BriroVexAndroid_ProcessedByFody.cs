// ReSharper disable once InconsistentNaming
class BriroVexAndroid_ProcessedByFody
{
    /// <summary>
    /// Version of the Fody weaver that processed this assembly.
    /// </summary>
    internal const string FodyVersion = "6.3.0.0";
    /// <summary>
    /// Version of the Realm database used in processing.
    /// </summary>
    internal const string  Realm = "5.1.3.0";
}
