// Stand-in for the workstation's common helpers (Novel.CommonUtil): login data, JSON, mapping and
// logging, each handing on to the served package that does the work.
using AutoMapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Novel.CommonUtil
{
    /// <summary>
    /// 当前登录用户
    /// </summary>
    public static class CommonData
    {
        public static string UserId { get; set; }
        public static IEnumerable<string> Rights { get; set; }
    }

    public class ValueName
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}

namespace Novel.CommonUtil.Helpers
{
    public static class JsonHelper
    {
        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// 通过 JSON 转换为另一类型，同名属性被复制
        /// </summary>
        public static T Convert<T>(object obj)
        {
            return Deserialize<T>(Serialize(obj));
        }
    }

    public static class MapperHelper
    {
        /// <summary>
        /// 用 AutoMapper 的全局配置把源对象映射到已有的目标对象
        /// </summary>
        public static TDestination Convert<TDestination, TSource>(TSource source, TDestination destination)
        {
            return Mapper.Map(source, destination);
        }
    }

    public static class LogHelper
    {
        private static readonly string LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "NovelReport.log");

        public static void WriteLog(string message)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
            File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message + Environment.NewLine);
        }
    }
}
