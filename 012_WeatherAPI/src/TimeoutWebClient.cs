/*
 * Subclasses WebClient so that each request it creates gets the millisecond timeout given to the
 * constructor, letting slow downloads fail rather than hang; the value is applied in GetWebRequest
 * whenever a request is built.
 */
using System;
using System.Net;

namespace WeatherAPI
{
    class TimeoutWebClient : WebClient
    {
        /*============================*/
        /*     TimeoutWebClient       */
        /*============================*/
        private int timeout;
        public int Timeout { get; set; }
        public TimeoutWebClient(int t){
            this.timeout = t;
        }
        protected override WebRequest GetWebRequest(Uri address){
            //タイムアウト設定を追加(小さめの値によって、data取得のハング回避)
            WebRequest wr = base.GetWebRequest(address);
            wr.Timeout = this.timeout;
            return wr;
        }
    }
}
