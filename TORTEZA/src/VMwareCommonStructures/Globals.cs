/*
 * Declares an empty serializable class with no members.
 */
using System;

namespace TORTEZA.VMwareCommonStructures
{
    [Serializable]
    class Globals
    {
    }
}
