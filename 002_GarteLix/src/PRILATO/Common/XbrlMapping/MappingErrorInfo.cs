/*
 * Records one mapping validation problem: the element it concerns, the error type, an optional
 * message and the link targets found missing. All four are plain settable properties that start as
 * null or as the enum's default value.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System;

namespace PRILATO.Common.XbrlMapping
{
    class MappingErrorInfo
    {
        private MappingElementBase _mappingEle;

        public MappingElementBase MappingEle
            {get {return _mappingEle;} set {_mappingEle = value;}}

        private MappingErrorType _type;

        public MappingErrorType Type
            {get {return _type;} set {_type = value;}}

        private List<String> _missingLinkTo;
        public List<String> MissingLinkTo
            {get {return _missingLinkTo;} set {_missingLinkTo = value;}}

        private string _errorMsg;
        public string ErrorMsg
            {get {return _errorMsg;} set {_errorMsg = value;}}
    }
}
