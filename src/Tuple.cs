/*
 * A two-field value pair with value equality. Fields compare with Object.Equals, and the hash XORs
 * the hashes of the non-null fields.
 */
using System;

public struct Tuple<T1, T2> : IEquatable<Object>
{
	public T1 obj1;
	public T2 obj2;
	
	public Tuple(T1 obj1, T2 obj2)
	{
		this.obj1 = obj1;
		this.obj2 = obj2;
	}
	
	public override bool Equals(object other)
	{
		if (other == null) 
		{
			return false;
		}
		
		// An object that is not this Tuple type makes the cast throw InvalidCastException.
		Tuple<T1, T2> cast = (Tuple<T1, T2>)other;
		 return Object.Equals(obj1, cast.obj1) && Object.Equals(obj2, cast.obj2);
	}
	
	public override int GetHashCode()
	{
		if (obj1 != null && obj2 != null){
			return obj1.GetHashCode() ^ obj2.GetHashCode();
		}else if (obj1 != null){
			return obj1.GetHashCode();
		}else if (obj2 != null){
			return obj2.GetHashCode();
		}else{
			return 0;
		}
	}

	public static bool operator ==(Tuple<T1,T2> x, Tuple<T1,T2> y) {
		if(Object.ReferenceEquals(x,null) || Object.ReferenceEquals(y,null))
			return Object.Equals(x, y);
		return x.Equals(y);
	}
	public static bool operator !=(Tuple<T1,T2> x, Tuple<T1,T2> y) {
		return !(x == y);
	}
}
