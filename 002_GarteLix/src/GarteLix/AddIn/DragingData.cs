/*
 * Serializable wrapper that carries a single HeaderModel through its Header property.
 */
using System;

namespace GarteLix.Addin
{
    [Serializable]
    public class DragingData
    {
        HeaderModel header;


        public HeaderModel Header
        {
            get { return header; }
            set { header = value;}
        }
    }
}
