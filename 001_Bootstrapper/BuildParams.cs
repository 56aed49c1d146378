/*
 * Exposes a fixed build version, parsed anew from a literal on each read.
 */
using System;

namespace Bootstrapper
{
    public static class BuildParams
    {
        public static Version Version { get { return new Version("1.2.0.52"); } }
    }
}
