/*
 * Declares a chart class with only an empty constructor and no state.
 */
namespace TestStation
{
    class ChartControl
    {
        public ChartControl()
        {

        }
    }
}
