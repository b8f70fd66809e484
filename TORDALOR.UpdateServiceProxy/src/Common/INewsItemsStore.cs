/*
 * Contract for persisting news items, filtered on load by category plus either a date or a pair of
 * versions; the version-pair query also has a variant returning NewsItemEx.
 */
using System;
using System.Collections.Generic;

namespace TORDALOR.UpdateServiceProxy.Common
{
    public interface INewsItemsStore
    {
        IList<TORDALOR.UpdateServiceProxy.NewsItem> Load(string category, DateTime actualDate);
        IList<TORDALOR.UpdateServiceProxy.NewsItem> Load(string category, Version fromVersion, Version toVersion);
        IList<TORDALOR.UpdateServiceProxy.NewsItem> LoadAll();
        void Save(IList<TORDALOR.UpdateServiceProxy.NewsItem> newsItems);
        IList<NewsItemEx> LoadEx(string category, Version fromVersion, Version toVersion);
    }
}
