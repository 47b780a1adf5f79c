CREATE TABLE cliente (razao_social TEXT, cnpj_cliente TEXT, cliente_valido TEXT);
CREATE TABLE atualizacao (Atualizando INTEGER);
INSERT INTO atualizacao (Atualizando) VALUES (0);
