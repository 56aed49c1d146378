/*
 * Names the stages and failure causes of an update check, download and install, numbered in
 * sequence from zero.
 */
using System.Windows;
using CalneVio.Common;

namespace CalneVio.AutoUpdate.ViewModel
{
    public enum UpdateStateEnum
    {         
        /// <summary>
        /// The explicit zero makes this state the enum's default value.
        /// </summary>
        UPDATE_INITIAL = 0,
        UPDATE_CHECKING,
        UPDATE_AVAILABLE,
        UPDATE_DOWNLOADING,
        UPDATE_DWONLOADED,
        UPDATE_UNAVAILABLE,
        ERROR_GETTING_UPDATE,
        ERROR_DOWNLOADING_UPDATE,
        ERROR_ANOTHER_VERSION_INSTALLED,
        ERROR_DISK_FULL,
        ERROR_CREATE_UPDATEXML_FAILED,
        ERROR_CREATE_UPDATETEMP_FAILED,
    }
}
