using System;

// Body of the SaveBulkData cloud function: {"data": {path: value, ...}}.
[Serializable]
public class ab<T>
{
    public T data;

    public ab(T data)
    {
        this.data = data;
    }
}
