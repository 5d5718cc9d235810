global using RUAReader = rua.Reader;
