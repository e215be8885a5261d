using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.Interfaces;
using static JALRATO.ServicesContainer.ShortCut;

namespace JALRATO.CORE
{
    /// <summary>The base of the read-only info objects: made from one row of a reader.</summary>
    [Serializable]
    public abstract class RBOInfo<T> : ReadOnlyBase<T> where T : RBOInfo<T>
    {
        public static T GetInfo(SafeDataReader dr)
        {
            var info = (T)Activator.CreateInstance(typeof(T), true);
            info.FetchObject(dr);
            return info;
        }

        protected virtual void FetchObject(SafeDataReader dr)
        {
        }
    }

    /// <summary>
    /// The base of the info lists: read with a <see cref="Criteria"/> (entity and SQL), cached under
    /// <see cref="GetCacheKeyInfoList"/> and, as a dictionary by code, under <see cref="GetCacheKeyInfoDictionary"/>.
    /// </summary>
    [Serializable]
    public abstract class RBOInfoList<L, C> : ReadOnlyListBase<L, C> where L : RBOInfoList<L, C> where C : IInfo
    {
        /// <summary>The entity the list was read from.</summary>
        protected string _DTB = string.Empty;

        [Serializable]
        protected class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<string> SqlTextProperty = RegisterProperty<string>(c => c.SqlText, string.Empty);

            public string SqlText
            {
                get => ReadProperty(SqlTextProperty);
                set => LoadProperty(SqlTextProperty, value);
            }
        }

        /// <summary>The entity whose tables hold the list's data.</summary>
        protected static string GetDTB() => Ctx.EntityInfo.GetMasterEntityCode(typeof(L));

        public static string GetCacheKeyInfoList() => $"{typeof(L)}_{Ctx.EntityInfo.GetMasterEntityCode(typeof(L))}";

        public static string GetCacheKeyInfoDictionary() => GetCacheKeyInfoList() + "_Dic";

        /// <summary>An item of the list made from the reader's current row (<see cref="RBOInfo{T}.GetInfo"/> of the item's class).</summary>
        protected static C GetInfo(SafeDataReader dr)
        {
            var getInfo = typeof(C).GetMethod("GetInfo", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy, null, new[] { typeof(SafeDataReader) }, null);
            return (C)getInfo.Invoke(null, new object[] { dr });
        }

        /// <summary>The unfiltered list by code, from the list's own <c>GetInfoListAsync(filters)</c>.</summary>
        protected static Task<Dictionary<string, C>> GetInfoDicAsync()
        {
            return Cache.GetAsync(GetCacheKeyInfoDictionary(), async () =>
            {
                var method = typeof(L).GetMethod("GetInfoListAsync", new[] { typeof(Dictionary<string, string>) });
                var list = await (Task<L>)method.Invoke(null, new object[] { new Dictionary<string, string>() });
                return ToDictionary(list);
            });
        }

        protected static Dictionary<string, C> GetInfoDic()
        {
            return Cache.Get(GetCacheKeyInfoDictionary(), () =>
            {
                var method = typeof(L).GetMethod("GetInfoList", new[] { typeof(Dictionary<string, string>) });
                return ToDictionary((L)method.Invoke(null, new object[] { new Dictionary<string, string>() }));
            });
        }

        private static Dictionary<string, C> ToDictionary(L pList)
        {
            var dic = new Dictionary<string, C>();
            foreach (var item in pList.Where(i => !dic.ContainsKey(i.Code))) dic.Add(item.Code, item);
            return dic;
        }
    }
}
