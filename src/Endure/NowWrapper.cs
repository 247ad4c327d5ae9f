/*
 * Returns the UTC now through a virtual method, so subclasses can substitute another clock.
 */
using System;

namespace Endure
{
    public class NowWrapper
    {
        public virtual DateTime get()
        {
            return DateTime.UtcNow;
        }
    }
}
