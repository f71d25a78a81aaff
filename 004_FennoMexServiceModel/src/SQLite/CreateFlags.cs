/*
 * Bit flags for table creation; AllImplicit is ImplicitPK and ImplicitIndex combined.
 */
using System;

namespace SQLite
{
    [Flags]
    public enum CreateFlags
    {
        None = 0,
        ImplicitPK = 1,
        ImplicitIndex = 2,
        AllImplicit = 3,
        AutoIncPK = 4
    }
}
