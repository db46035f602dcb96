public record bt<T1, T2>(T1 first, T2 second);
