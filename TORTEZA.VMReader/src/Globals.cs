/*
 * Declares an empty class whose only member is a default constructor.
 */
namespace TORTEZA.VMReader
{
    class Globals
    {
        public Globals()
        {

        }

       
    }
}
