/*
 * Contract for a command that is started with Calistir and is handed log and operating-system
 * services through two setter methods.
 */
namespace RALROVO.Komut
{
    public interface IKomut
    {
        void Calistir();
        void LogServisi(global::Torteto.ILog Log);
        void IsletimSistemiServisi(global::Torteto.IIsletimSistemi isletimSistemi);
    }
}
