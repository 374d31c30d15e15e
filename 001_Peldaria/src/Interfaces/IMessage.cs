/*
 * Contract for showing a message as either a long or short alert.
 */
namespace Peldaria.Interfaces
{
    public interface IMessage
    {
        void LongAlert(string message);
        void ShortAlert(string message);
    }
}
