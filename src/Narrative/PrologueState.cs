/*
 * Declares three prologue stages; FindJar comes first and is the default value.
 */
namespace LastRide.Narrative
{
    public enum PrologueState
    {
        FindJar,
        JarTaken,
        SparkPlaced,
    }
}
