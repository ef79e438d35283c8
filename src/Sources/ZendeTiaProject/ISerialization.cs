/*
 * Declares one parameterless, void Save operation for implementing types to supply.
 */
namespace ZendeTia
{
    public interface ISerialization
    {
        void Save();
    }
}
