// Stands in for the part of Newtonsoft.Json's DefaultContractResolver that the package keeps internal: the name
// table a resolver hands out. The package's own serializer does not ask this one for it.
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

public class ContractResolverBase : DefaultContractResolver
{
    private readonly DefaultJsonNameTable nameTable = new DefaultJsonNameTable();

    internal virtual DefaultJsonNameTable GetNameTable() => nameTable;
}
