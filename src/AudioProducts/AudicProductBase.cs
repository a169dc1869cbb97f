/*
 * Stores a brand and model pair and treats two instances as equal when both match ignoring case
 * under the current culture, with a hash built to agree. basicInfo formats the pair for display
 * and can be overridden.
 */
using System;

namespace GARDENIA.AudioProducts
{
    public class AudicProductBase
    {
        public string brand, model;
        public AudicProductBase(string brand_, string model_)
        {
            this.brand = brand_;
            this.model = model_;
        }

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (!(obj is AudicProductBase))
            {
                return false;
            }
            AudicProductBase other = obj as AudicProductBase;
            // The type check accepts derived types, so a subclass instance equals a base instance
            // with matching brand and model.
            return string.Equals(this.brand, other.brand, StringComparison.CurrentCultureIgnoreCase) && string.Equals(this.model, other.model, StringComparison.CurrentCultureIgnoreCase);
        }
        public override int GetHashCode()
        {
            // Hashing the joined text keeps equal objects hashing alike; brand "Ab" with model "C"
            // and brand "A" with model "bC" share a hash yet are unequal.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(brand + model);
        }

        public virtual string basicInfo
        {
            get
            {
                // A null field renders as empty text.
                return string.Format("{0}  {1}", brand, model);
            }
        }
    }
}
