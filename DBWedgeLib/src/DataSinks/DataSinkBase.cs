/*
 * Holds the placeholder markers shared by data sink classes: names enclosed in percent signs, a
 * pattern that finds them, and the reserved names for data, device, timing and action details.
 */
using SharedCore;
using SharedCore.Models.Parameters;
using SharedCore.Models.Response;
using Microsoft.Extensions.Logging;
using DBWedgeLib.Infrastructure;

namespace DBWedgeLib.DataSinks
{
    public class DataSinkBase
    {
        protected const string _placeholderPrefix = "%";
        protected const string _placeholderSuffix = "%";
        /// <summary>
        /// As a regular expression, the lazy (.+?) captures the shortest name between two percent
        /// signs, so "%A% and %B%" yields A and B rather than one match spanning both.
        /// </summary>
        protected const string _placeholderPattern = _placeholderPrefix + "(.+?)" + _placeholderSuffix;
        /// <summary>
        /// Reserved names start with $, as in %$DEVICEID%, so the general pattern also matches them
        /// and captures names with a leading $.
        /// </summary>
        protected const string _allIdentifier = _placeholderPrefix + "$ALL" + _placeholderSuffix;
        protected const string _deviceIdIdentifier = _placeholderPrefix + "$DEVICEID" + _placeholderSuffix;
        protected const string _deviceNameIdentifier = _placeholderPrefix + "$DEVICENAME" + _placeholderSuffix;
        protected const string _aquisitionTimeIdentifier = _placeholderPrefix + "$ACQUISITIONTIME" + _placeholderSuffix;
        protected const string _sendTimeIdentifier = _placeholderPrefix + "$SENDTIME" + _placeholderSuffix;
        protected const string _receiveTimeIdentifier = _placeholderPrefix + "$RECEIVETIME" + _placeholderSuffix;
        protected const string _requiredActionIdentifier = _placeholderPrefix + "$ACTION" + _placeholderSuffix;
    }
}
