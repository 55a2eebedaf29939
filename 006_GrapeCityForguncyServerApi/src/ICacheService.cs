using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace GrapeCity.Forguncy.ServerApi
{
    /// <summary>
    /// Values are stored as object, so Get&lt;T&gt; relies on the caller knowing the stored type.
    /// Replace applies only when the key already exists, unlike Add. The TimeSpan overloads of Add
    /// and Replace carry an expiry. Hidden from IntelliSense but public.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface ICacheService
    {
        /// <summary>
        /// 判断一个键是否存在
        /// </summary>
        /// <param name="key">字符串类型的键</param>
        bool Exists(string key);

        /// <summary>
        /// 将指定的对象添加到缓存中
        /// </summary>
        /// <param name="key">字符串类型的键</param>
        /// <param name="value">添加的对象</param>
        bool Add(string key, object value);

        /// <summary>
        /// 将指定的对象添加到缓存中
        /// </summary>
        /// <param name="key">字符串类型的键</param>
        /// <param name="value">添加的对象</param>
        /// <param name="expiresIn">添加对象的过期时间</param>
        bool Add(string key, object value, TimeSpan expiresIn);

        /// <summary>
        /// 移除指定键的缓存
        /// </summary>
        /// <param name="key">字符串类型的键</param>
        bool Remove(string key);

        /// <summary>
        /// 移除一组指定的缓存
        /// </summary>
        /// <param name="keys">一组字符串的键</param>
        void RemoveAll(IEnumerable<string> keys);

        /// <summary>
        /// 获取指定的键的缓存
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">字符串类型的键</param>
        /// <returns></returns>
        T Get<T>(string key);

        /// <summary>
        /// 获取指定的键的缓存
        /// </summary>
        /// <param name="key">字符串类型的键</param>
        object Get(string key);

        /// <summary>
        /// 替换一个指定的键的缓存，前提时该键存在
        /// </summary>
        /// <param name="key">字符串类型的键</param>
        /// <param name="value">替代的数据</param>
        bool Replace(string key, object value);

        /// <summary>
        /// 替换一个指定的键的缓存，前提时该键存在
        /// </summary>
        /// <param name="key">字符串类型的键</param>
        /// <param name="value">替代的数据</param>
        /// <param name="expiresIn">新数据的过期时间</param>
        bool Replace(string key, object value, TimeSpan expiresIn);
    }
}
