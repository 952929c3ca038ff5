/*
 * Abstract output whose subclasses implement init and setOutput for one double value.
 */
namespace TestStation
{
    abstract class Output
    {
        public Output()
        {
        }

        public abstract void init();

        public abstract void setOutput(double data);
    }
}
