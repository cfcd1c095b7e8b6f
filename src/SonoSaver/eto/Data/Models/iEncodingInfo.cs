/*
 * Wraps an EncodingInfo so that ToString gives a readable label.
 */
using System;
using System.Text;

namespace SonoSaver.eto.Data.Models {
    public class iEncodingInfo {
        public EncodingInfo EncodingInfo;

        public iEncodingInfo(EncodingInfo encodingInfo) {
            this.EncodingInfo = encodingInfo;
        }
        /// <summary>
        /// Gives NAME - Codepage N, prefixed with DisplayName unless that begins with
        /// globalization. in any letter case, for example Unicode (UTF-8) - UTF-8 - Codepage 65001.
        /// </summary>
        public override string ToString() {
            string tmp = string.Format("{0} - Codepage {1}", this.EncodingInfo.Name.ToUpper(), this.EncodingInfo.CodePage);
            if (!this.EncodingInfo.DisplayName.ToLower().StartsWith("globalization.")) {
                tmp = this.EncodingInfo.DisplayName + " - " + tmp;
            }
            return tmp;
        }
    }
}
