using System.Text;

namespace BelriNex.Model.Config {
    /// <summary>
    /// Base for config descriptions with an id and a name. ToString wraps the fields in braces;
    /// subclasses add their own fields by overriding AppendFields and calling the base, giving text
    /// like "{Id: 3, Name: Mine}".
    /// </summary>
    public class Description {		
        public int Id;
        public string Name;

        public override string ToString() {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("{");
            AppendFields(stringBuilder);
            stringBuilder.Append("}");
            return stringBuilder.ToString();
        }

        protected virtual void AppendFields(StringBuilder sb) {
            sb.Append("Id: ").Append(Id).Append(", Name: ").Append(Name);
        }
    }
}
