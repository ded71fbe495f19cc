/*
 * An empty UI manager base class that derives from CBase and adds no members of its own.
 */
using PRISATROBase;

namespace ExtLua.LuaUI
{
    /// <summary>
    /// UI管理基类
    /// </summary>
    public class CMgrLuaUI : CBase
    {
        public CMgrLuaUI()
        {

        }

    }
}
