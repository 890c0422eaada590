/*
 * Fetches current weather conditions as XML from a web API and stores selected values in public
 * static string fields, and separately builds a list of city names for a country. parseCityData
 * clears the fields, requests by country and city, and scans the response for known element names.
 * If any of the four core values is missing, it takes a location path from the same response and
 * retries through AmbiguousSearch, which refills the same fields. Each lookup returns a bool, and
 * any failure (network, timeout, bad XML, an error element or missing data) is caught, leaving the
 * fields or list empty. Callers set the key first and read results from the shared static fields
 * after a call returns true; every call overwrites them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;

namespace WeatherAPI
{
    public static class UseWeatherAPI
    {
        /* データを格納する変数(パブリック) */
        public static string wunderground_key = "YOUR_WUNDERGROUND_API_KEY";
        /// <summary>
        /// Result fields hold raw element text; each lookup resets them to empty first, so an empty
        /// string means the value was not found in the response.
        /// </summary>
        public static string weather = "";
        public static string relative_humidity = "";
        public static string temperature_F = "";
        public static string temperature_C = "";
        public static string visibility_km = "";
        public static string UV = "";
        public static string wind_kph = "";
        /// <summary>
        /// City names filled by parseCountryToCity, in document order with duplicates kept; it is
        /// cleared at the start of each call and again on failure.
        /// </summary>
        public static List<string> list = new List<string>();

        /* APIキーを指定する関数 */
        public static void SetKey(string k)
        {
            // Takes effect for the next request, since each method reads the key when it builds
            // its URL.
            wunderground_key = k;
        }

        /*関数*/
        /*  parseCityData => 地域名もしくは座標から気象情報を取得する
         * ＩＮ  country  : 国名 
         *       city     : 地域名もしくは座標
         * ＯＵＴ 成功時 "true" , 失敗時 "false" */
        public static bool parseCityData(string country, string city)
        {
            // Network errors, timeouts, XML parse errors and the explicit throws below all land in
            // the catch block, which clears every result field and returns false.
            try
            {
                /* 値の初期化*/
                weather = "";
                relative_humidity = "";
                temperature_F = "";
                temperature_C = "";
                visibility_km = "";
                UV = "";
                wind_kph = "";

                // country and city are inserted as path segments as given, e.g. Japan and Tokyo
                // give a path ending in /conditions/q/Japan/Tokyo.xml.
                string url = "http://api.wunderground.com/api/" + wunderground_key + "/conditions/q/" + country + "/" + city + ".xml";

                using TimeoutWebClient wc = new TimeoutWebClient(2500);
                // The 2500 ms timeout comes from the client constructed above, which the using
                // declaration disposes when the try block ends; response bytes are decoded as
                // UTF-8.
                wc.Encoding = Encoding.UTF8;
                string documentElement = wc.DownloadString(url);

                using (var reader = XmlReader.Create(new StringReader(documentElement))){
                    while (reader.Read()){
                        switch (reader.NodeType){
                            case XmlNodeType.Element:
                                if (reader.Name.Equals("icon")){
                                    // Steps to the node right after the start tag, which is the
                                    // element's text when it has content; if the same element name
                                    // appears again, the later value overwrites this one.
                                    reader.Read();
                                    weather = reader.Value;
                                }
                                else if (reader.Name.Equals("temp_f")){
                                    reader.Read();
                                    temperature_F = reader.Value;
                                }
                                else if (reader.Name.Equals("temp_c")){
                                    reader.Read();
                                    temperature_C = reader.Value;
                                }
                                else if (reader.Name.Equals("relative_humidity")){
                                    reader.Read();
                                    relative_humidity = reader.Value;
                                }
                                else if (reader.Name.Equals("visibility_km")){
                                    reader.Read();
                                    visibility_km = reader.Value;
                                }
                                else if (reader.Name.Equals("UV"))
                                {
                                    reader.Read();
                                    UV = reader.Value;
                                }
                                else if (reader.Name.Equals("wind_kph"))
                                {
                                    reader.Read();
                                    wind_kph = reader.Value;
                                }
                                else if (reader.Name.Equals("error")){
                                    // An error element in the response aborts the scan; the throw
                                    // only routes control to the catch block so the fields are
                                    // cleared.
                                    Exception ex = new Exception("");
                                    throw ex;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }

                /* 該当する地域がなかったか？ */
                if (weather.Equals("") || relative_humidity.Equals("") || temperature_F.Equals("") || temperature_C.Equals(""))
                {
                    // あいまい検索 //
                    string zmw = "";
                    // Reached only when weather, humidity or either temperature is still empty;
                    // visibility, UV and wind may be missing without triggering this. The same
                    // downloaded text is scanned again for an l element whose text serves as the
                    // location path for a retry.
                    using (var reader = XmlReader.Create(new StringReader(documentElement)))
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("l"))
                            {
                                reader.Read();
                                zmw = reader.Value;
                            }
                            // Stop at the first non-empty value, so only that l entry is used; an
                            // l with empty text lets the scan continue to the next one.
                            if (!zmw.Equals(""))
                            {
                                break;
                            }
                        }
                        // No l element with text means there is no candidate location, so the
                        // lookup fails.
                        if (zmw.Equals(""))
                        {
                            Exception ex_ = new Exception("");
                            throw ex_;
                        }
                    }
                    // AmbiguousSearch clears and refills the same static fields, so on success
                    // they hold the retry's values; its false result becomes a failure here, which
                    // clears the fields once more.
                    if (!AmbiguousSearch(zmw))
                    {
                        Exception ex__ = new Exception("");
                        throw ex__;
                    }
                    // あいまい検索 //
                }
                return true;
            }
            catch (Exception)
            {
                /* 失敗 */
                weather = "";
                relative_humidity = "";
                temperature_F = "";
                temperature_C = "";
                visibility_km = "";
                UV = "";
                wind_kph = "";
                return false;
            }
        }

        /*関数*/
        /*  AmbiguousSearch => チームＺＭＷを元にアクセスする
        * ＩＮ  zmw  : チームＺＭＷ
        * ＯＵＴ 成功時 "true" , 失敗時 "false" */
        public static bool AmbiguousSearch(string zmw)
        {
            try{
                weather = "";
                relative_humidity = "";
                temperature_F = "";
                temperature_C = "";
                visibility_km = "";
                UV = "";
                wind_kph = "";

                // zmw is appended directly after the conditions segment with no separator added,
                // so it must start with its own path separator.
                string url = "http://api.wunderground.com/api/" + wunderground_key + "/conditions" + zmw + ".xml";

                using TimeoutWebClient wc = new TimeoutWebClient(2500);
                wc.Encoding = Encoding.UTF8;
                string documentElement = wc.DownloadString(url);

                using (var reader = XmlReader.Create(new StringReader(documentElement))){
                    while (reader.Read()){
                        switch (reader.NodeType){
                            case XmlNodeType.Element:
                                if (reader.Name.Equals("icon")){
                                    reader.Read();
                                    weather = reader.Value;
                                }
                                else if (reader.Name.Equals("temp_f")){
                                    reader.Read();
                                    temperature_F = reader.Value;
                                }
                                else if (reader.Name.Equals("temp_c")){
                                    reader.Read();
                                    temperature_C = reader.Value;
                                }
                                else if (reader.Name.Equals("relative_humidity")){
                                    reader.Read();
                                    relative_humidity = reader.Value;
                                }
                                else if (reader.Name.Equals("visibility_km")){
                                    reader.Read();
                                    visibility_km = reader.Value;
                                }
                                else if (reader.Name.Equals("UV"))
                                {
                                    reader.Read();
                                    UV = reader.Value;
                                }
                                else if (reader.Name.Equals("wind_kph"))
                                {
                                    reader.Read();
                                    wind_kph = reader.Value;
                                }
                                else if (reader.Name.Equals("error")){
                                    Exception ex2 = new Exception("");
                                    throw ex2;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }

                /* 該当する地域がなかったか？ */
                if (weather.Equals("") || relative_humidity.Equals("") || temperature_F.Equals("") || temperature_C.Equals(""))
                {
                    // Unlike parseCityData there is no further fallback here: any missing core
                    // value means failure.
                    Exception ex3 = new Exception("");
                    throw ex3;
                }

                return true;
            }
            catch (Exception){
                weather = "";
                relative_humidity = "";
                temperature_F = "";
                temperature_C = "";
                visibility_km = "";
                UV = "";
                wind_kph = "";
                return false;
            }
        }

        /*関数*/
        /*  parseCountryToCity => 国名から地域名一覧を得るます
         * ＩＮ country : 国名
                lang    :  言語
        * ＯＵＴ 成功時 "true" , 失敗時 "false" */
        public static bool parseCountryToCity(string country,string lang)
        {
            try
            {
                /* リストクリア */
                list.Clear();
                // lang goes into a lang: segment before the query, e.g. lang JP and country Japan
                // give a path ending in /conditions/lang:JP/q/Japan.xml.
                string url = "http://api.wunderground.com/api/" + wunderground_key + "/conditions" + "/lang:"+lang+ "/q/" + country + ".xml";
                string text = "";

                using TimeoutWebClient wc = new TimeoutWebClient(2000);
                // Uses a 2000 ms timeout, shorter than the 2500 ms used for condition lookups.
                wc.Encoding = Encoding.UTF8;
                string documentElement = wc.DownloadString(url);

                using (var reader = XmlReader.Create(new StringReader(documentElement))){
                    while (reader.Read()){
                        switch (reader.NodeType){
                            case XmlNodeType.Element:
                                if (reader.Name.Equals("city")){
                                    reader.Read();
                                    text = reader.Value;
                                    // Each city element adds the value of the node that follows
                                    // its start tag, appended in the order the response lists
                                    // them.
                                    list.Add(text);
                                }
                                else if (reader.Name.Equals("error")){
                                    Exception ex4 = new Exception("");
                                    throw ex4;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }

                /* 該当する地域がなかったか？ */
                if (list.Count == 0)
                {
                    // An empty list counts as failure even when the response had no error element.
                    Exception ex5 = new Exception("");
                    throw ex5;
                }
                return true;
            }
            catch (Exception)
            {
                /* リストクリア */
                list.Clear();
                // The list is cleared on failure, so a response that throws partway through never
                // leaves a partial list behind.
                return false;
            }
        }
    }
}
