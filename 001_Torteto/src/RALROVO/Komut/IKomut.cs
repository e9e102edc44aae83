namespace RALROVO.Komut
{
    /// <summary>
    /// A command that gets its log and OS services through the setter methods before Calistir runs.
    /// </summary>
    public interface IKomut
    {
        void Calistir();
        void LogServisi(Torteto.ILog Log);
        void IsletimSistemiServisi(Torteto.IIsletimSistemi isletimSistemi);
    }
}
