/*
 * Wraps an integer session id as a value-like key. Equality and the hash code both use only the
 * id, so two instances with the same number match in dictionaries and sets, and ToString prints
 * the number.
 */
namespace Com.Dalvedex.Service
{
    public class SessionId
    {
        private int _id;
        public int ID
        {
            get
            {
                return _id;
            }
        }

        public SessionId(int id)
        {
            _id = id;
        }
        public override bool Equals(object obj)
        {
            if (obj != null)
            {
                SessionId s = (SessionId)obj;
                return this._id == s._id;
            }
            else if (this == null)
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return _id;
        }
        public override string ToString()
        {
            return _id.ToString();
        }
    }
}
