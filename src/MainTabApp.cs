/*
 * Declares an internal class whose only member is an empty parameterless constructor.
 */
using System.Drawing.Drawing2D;
using System.Windows.Forms;


using SysKobo.Stdlib;

namespace OfficeWorker
{
    class MainTabApp
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainTabApp()
        {
        }
    }
}
