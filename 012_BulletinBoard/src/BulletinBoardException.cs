/*
 * An exception that carries an application ErrorCode, an optional underlying exception and
 * optional extra text. ToString lists the parts that are present, for example "ErrorCode: BoxNet
 * ErrorInfo: GetTicket" when there is no source exception.
 */
using System;

namespace BulletinBoard
{
    public class BulletinBoardException : Exception
    {
        Exception _sourceException;
        ErrorCode _code;
        string _errorInfo;

        public BulletinBoardException( ErrorCode code, Exception e, string errorInfo ) {
            _code = code;
            _sourceException = e;
            _errorInfo = errorInfo;
        }

        public BulletinBoardException( ErrorCode code, Exception e ) {
            _code = code;
            _sourceException = e;
            _errorInfo = "";
        }

        public override string ToString() {
            var s = "ErrorCode: " + _code.ToString();
            if( _sourceException != null ) {
                s += " Exception: " + _sourceException.ToString();
            }
            if( !String.IsNullOrEmpty(_errorInfo) ) {
                s += (" ErrorInfo: " + _errorInfo);
            }
            return s;
        }
    }
}
