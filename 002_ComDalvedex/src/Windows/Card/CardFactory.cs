/*
 * Declares CardFactory, which holds no state and has only an empty constructor.
 */
namespace Com.Dalvedex.Windows.Card
{
    public class CardFactory
    {
        public CardFactory() { }
    }
}
