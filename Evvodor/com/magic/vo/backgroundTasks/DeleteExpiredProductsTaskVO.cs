/*
 * Carries a system date, product path and thumbnail path as plain public string fields with no
 * checks.
 */
using System;

namespace evranex.com.magic.vo.backgroundTasks
{
    public class DeleteExpiredProductsTaskVO
    {
        public String SystemDate;
        public String ProductPath;
        public String ThumbnailPath;
    }
}
