/*
 * Activates a license key in four 4-character parts. DoActivate first runs the offline CheckKey
 * test and only then POSTs the parts to a fixed URL, turning the server's reply body into a
 * RESULT_CODE. Any exception during the request or the reply is reported as TIMEOUT_ERROR.
 */
using System;
using System.Text;
using System.Windows;

namespace ShiftWork
{
    static class Activation
    {
        // アクティベーション用URL
        private const string url = "http://www.activation-server.example/activation/";

        // ライセンスアクティベーション
        public static RESULT_CODE DoActivate(string key1, string key2, string key3, string key4)
        {

            // チェックサムチェック
            if (!CheckKey( key1, key2, key3, key4)) return RESULT_CODE.CHECKSUM_ERROR;

            // 文字コードをシフトJISに設定する
            Encoding enc = Encoding.GetEncoding("shift_jis");

            // POSTで送信する値作成
            string param = "KEY1=" + key1 + "&KEY2=" + key2 + "&KEY3=" + key3 + "&KEY4=" + key4;
            // URLエンコードされた文字列をバイト配列へ変換する
            byte[] postDataBytes = Encoding.ASCII.GetBytes(param);
            
            // リクエスト
            try
            {
                // The form body was built before the try block, so its byte length is known here
                // and can be set as ContentLength before anything is written.
                System.Net.WebRequest req = System.Net.WebRequest.Create(url);

                // ContentTypeとContentLengthを設定
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = postDataBytes.Length;

                // 送信ストリームを取得し、書き込む
                System.IO.Stream reqStream = req.GetRequestStream();
                reqStream.Write(postDataBytes, 0, postDataBytes.Length);
                // The request stream is closed before GetResponse is called, so the request is
                // complete before the reply is read.
                reqStream.Close();

                // HttpWebResponseを取得
                System.Net.WebResponse res = req.GetResponse();
                // ResponseのStreamを取得
                System.IO.Stream resStream = res.GetResponseStream();
                // Responseボディ取得用のStreamReader作成
                System.IO.StreamReader sr = new System.IO.StreamReader(resStream, enc);
                // Responseボディを取得
                String resBody = sr.ReadToEnd();
                // Streamを閉じる
                sr.Close();

                // 結果判定
                if( resBody.Equals( "200")) return RESULT_CODE.OK;
                else if( resBody.Equals( "400")) return RESULT_CODE.MANYACTIVATE;
                else if (resBody.Equals("501")) return RESULT_CODE.INVALID_KEY;
                else return RESULT_CODE.ERROR;
            }
            catch (Exception)
            {
                // Every exception from this block lands here, including failures that are not
                // timeouts, such as a refused connection or an HTTP error status.
                return RESULT_CODE.TIMEOUT_ERROR;
            }
        }

        /// <summary>
        /// Each key part must be exactly 4 characters and parse as an int. A null part throws on
        /// the Length check instead of returning false.
        /// </summary>
        public static bool CheckKey( string key1, string key2, string key3, string key4)
        {
            int n;
            int checksum = 0;

            // 全体の長さを先に判定（なぜか桁数制限指定が使えないので）
            if (key1.Length != 4 || key2.Length != 4 || key3.Length != 4 || key4.Length != 4) return false;

            // key1を判断
            if (int.TryParse(key1, out n) == false) return false;

            // Adds the first two digits and the last two digits of the part, so "1234" adds 12 +
            // 34 = 46.
            checksum += (n / 100) + (n % 100);

            // key2を判断
            if (int.TryParse(key2, out n) == false) return false;

            checksum += (n / 100) + (n % 100);

            // key3を判断
            if (int.TryParse(key3, out n) == false) return false;

            checksum += (n / 100) + (n % 100);

            // key4を判断
            if (int.TryParse(key4, out n) == false) return false;

            // The last part adds only its first two digits. Its last two digits are the check
            // value, so it carries no checksum digits of its own.
            checksum += (n / 100);
            // Worked example: 1234, 5678 and 9012 give 46 + 134 + 102 = 282. For 3408, 34 is added
            // to make 316, and 316 % 77 = 8, which matches 3408 % 100 = 8. Because the check value
            // is a remainder mod 77, valid last two digits range from 00 to 76.
            n %= 100;

            // チェックサムチェック
            if (checksum % 77 != n) return false;

            return true;
        }

        /// <summary>
        /// OK, MANYACTIVATE and INVALID_KEY come from the server replies "200", "400" and "501".
        /// CHECKSUM_ERROR comes from CheckKey, TIMEOUT_ERROR from any exception, and ERROR from any
        /// other reply body.
        /// </summary>
        public enum RESULT_CODE
        {
            OK,
            CHECKSUM_ERROR,
            INVALID_KEY,
            MANYACTIVATE,
            TIMEOUT_ERROR,
            ERROR
        }
    }
}
