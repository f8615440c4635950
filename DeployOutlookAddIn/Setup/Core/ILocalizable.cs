/*
 * Items implementing this are called back through Localize each time the Localizer switches
 * language.
 */
namespace Setup.Core
{
    public interface ILocalizable
    {
        void Localize();
    }
}
