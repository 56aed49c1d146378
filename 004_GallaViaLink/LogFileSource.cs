using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CalneVio.Shell
{
  public  class LogFileSource
    {
        readonly DirectoryInfo _directoryPath;
        readonly string _filenamePattern;
        readonly int _maxAgeInDays;

        public LogFileSource(DirectoryInfo path, string pattern, int maxAge)
        {
            _directoryPath = path;
            _filenamePattern = pattern;
            _maxAgeInDays = maxAge;
        }


        public LogFileSource(string path, string pattern, int maxAge)
            : this(new DirectoryInfo(path), pattern, maxAge)
        {
        }

        /// <summary>
        ///  Enumerate files that are older than the specified number of days.
        /// </summary>
        /// <param name="nowTime">Indicator of "now" (for setting the target minimum files age)</param>
        public IEnumerable<FileInfo> GetLogFiles(DateTime nowTime)
        {
            // Files are collected here and yielded outside the try, because C# forbids yield
            // return inside a try that has a catch. Nothing runs until enumeration starts.
            FileInfo[] filesInDirectory = null;
            try
            {
                if (!_directoryPath.Exists)
                    yield break;
                filesInDirectory = _directoryPath.GetFiles(_filenamePattern, SearchOption.TopDirectoryOnly);
            }
            catch (Exception)
            {
                //Listing the folder may fail; treat it as having no files
            }
            if (filesInDirectory == null)
                yield break; //nothing to do

            // With maxAge 7, a file written exactly 7 days before nowTime is included.
            // LastWriteTime is local time, so nowTime should be local too.
            var yesterday = nowTime.AddDays(-_maxAgeInDays);
            var orderingByTime = from fileInfo in filesInDirectory
                                 where DateTime.Compare(yesterday, fileInfo.LastWriteTime) >= 0
                                 select fileInfo;
            foreach (var fileInfo in orderingByTime)
            {
                yield return fileInfo;
            }
        }
    }
}
