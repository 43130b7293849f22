/*
 * Wraps one presentation link and, at construction, caches the definition text of the role type
 * whose URI equals the link's role, so that ToString can show that text. The lookup scans every
 * role type of every schema in the taxonomy.
 */
using System;
using GalaSoft.MvvmLight;
using XBRLKernel;

namespace GarteLix.Addin
{
    public class PresentationLinkModel : ObservableObject
    {
        string disStr;
        PresentationLink link;
        public PresentationLink Link
        {
            get { return link; }
            private set { link = value; }
        }
        #region Constructor
        public PresentationLinkModel(PresentationLink link, XbrlTaxonomy taxonomy)
        {
            Link = link;
            disStr = GetRoleDefinition(link.Role, taxonomy);
        }
        #endregion

        #region Cover Methods
        public override string ToString()
        {
            return disStr;
        }

        #endregion Cover
        /// <summary>
        /// The first match in schema order wins. If no role type matches, an empty string is
        /// returned, so ToString yields empty text rather than null.
        /// </summary>
        private string GetRoleDefinition(string role, XbrlTaxonomy tax)
        {
            foreach (var schema in tax.Schemas)
            {
                foreach (var roleTp in schema.RoleTypes)
                {
                    if (roleTp.RoleURI.Equals(role)) return roleTp.Definition;
                }
            }
            return "";
        }
    }
}
